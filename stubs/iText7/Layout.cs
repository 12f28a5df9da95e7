// Stand-in for iText 7's layout part (iText.Layout and its Element and Properties parts): the
// document root and the canvas that places one paragraph of text at a point, at an angle, as
// MailExporter.EmlAndPdf.cs's watermark does. Drawing hands on to iTextSharp.LGPLv2.Core's PdfContentByte.
using System;
using iText.Kernel.Font;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Layout.Element;
using iText.Layout.Properties;
using BaseFont = iTextSharp.text.pdf.BaseFont;
using PdfContentByte = iTextSharp.text.pdf.PdfContentByte;
using Rectangle = iTextSharp.text.Rectangle;

namespace iText.Layout
{
	/// <summary>The layout root over a PDF document; nothing of this project is laid out through it.</summary>
	public class Document
	{
		public Document(PdfDocument pdfDoc) { }
	}

	public class Canvas
	{
		private readonly PdfCanvas canvas;

		public Canvas(PdfCanvas pdfCanvas, Rectangle rootArea) { canvas = pdfCanvas; }

		/// <summary>
		/// Shows the paragraph's text as one line anchored at (x, y) and turned by radAngle radians.
		/// No alignment means left and bottom, as in iText 7. The canvas is bound to its page already,
		/// so pageNumber changes nothing.
		/// </summary>
		public Canvas ShowTextAligned(Paragraph p, float x, float y, int pageNumber, TextAlignment? textAlign, VerticalAlignment? vertAlign, float radAngle)
		{
			BaseFont font = p.Font?.Inner ?? BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
			float descent = font.GetFontDescriptor(BaseFont.DESCENT, p.FontSize);
			float lift = vertAlign == VerticalAlignment.MIDDLE ? (font.GetFontDescriptor(BaseFont.ASCENT, p.FontSize) + descent) / 2 : descent;
			// The baseline moves down by "lift", across the turned text.
			float bx = x + lift * MathF.Sin(radAngle), by = y - lift * MathF.Cos(radAngle);
			PdfContentByte cb = canvas.Content;
			cb.BeginText();
			cb.SetFontAndSize(font, p.FontSize);
			cb.ShowTextAligned(textAlign == TextAlignment.CENTER ? PdfContentByte.ALIGN_CENTER : PdfContentByte.ALIGN_LEFT, p.Text, bx, by, radAngle * 180 / MathF.PI);
			cb.EndText();
			return this;
		}
	}
}

namespace iText.Layout.Element
{
	public class Paragraph
	{
		internal readonly string Text;
		internal PdfFont Font;
		internal float FontSize = 12;

		public Paragraph(string text) { Text = text; }

		public Paragraph SetFont(PdfFont font) { Font = font; return this; }

		public Paragraph SetFontSize(float fontSize) { FontSize = fontSize; return this; }
	}
}

namespace iText.Layout.Properties
{
	public enum TextAlignment { CENTER }

	public enum VerticalAlignment { MIDDLE }
}
