// Stand-in for Syncfusion's Word, Excel and PowerPoint to PDF converters (DocIO with
// DocIORenderer, XlsIORenderer, Presentation with PresentationToPdfConverter). No served package
// renders these formats, so every conversion throws NotSupportedException; PdfAttachmentMerge.cs
// logs that and goes on with the next attachment (for Word files after trying Aspose.Words).
using System;
using System.IO;

namespace Syncfusion.DocIO
{
	public enum FormatType { Word2013, Automatic }
}

namespace Syncfusion.DocIO.DLS
{
	/// <summary>Holds nothing: the document is not read, since it cannot be rendered.</summary>
	public class WordDocument : IDisposable
	{
		public WordDocument(Stream stream, FormatType formatType) { }

		public void Dispose() { }
	}
}

namespace Syncfusion.DocIORenderer
{
	public class DocIORenderer : IDisposable
	{
		public Syncfusion.Pdf.PdfDocument ConvertToPDF(Syncfusion.DocIO.DLS.WordDocument document) =>
			throw new NotSupportedException("Syncfusion stand-in: Word to PDF conversion is not available.");

		public void Dispose() { }
	}
}

namespace Syncfusion.XlsIORenderer
{
	public class XlsIORenderer
	{
		public Syncfusion.Pdf.PdfDocument ConvertToPDF(Stream stream) =>
			throw new NotSupportedException("Syncfusion stand-in: Excel to PDF conversion is not available.");
	}
}

namespace Syncfusion.Presentation
{
	public interface IPresentation { }

	public static class Presentation
	{
		public static IPresentation Open(string fileName) =>
			throw new NotSupportedException("Syncfusion stand-in: PowerPoint files cannot be opened.");
	}
}

namespace Syncfusion.PresentationToPdfConverter
{
	public static class PresentationToPdfConverter
	{
		public static Syncfusion.Pdf.PdfDocument Convert(Syncfusion.Presentation.IPresentation presentation) =>
			throw new NotSupportedException("Syncfusion stand-in: PowerPoint to PDF conversion is not available.");
	}
}
