// Stand-in for iText 7's font factories (iText.IO.Font, iText.Kernel.Font): a font program by
// name or file is an iTextSharp.LGPLv2.Core BaseFont, and a PdfFont carries it.
using iTextSharp.text.pdf;

namespace iText.IO.Font
{
	public static class FontProgramFactory
	{
		/// <summary>A standard PDF font name (such as "Helvetica") or the path of a font file.</summary>
		public static BaseFont CreateFont(string fontProgram) => BaseFont.CreateFont(fontProgram, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
	}
}

namespace iText.Kernel.Font
{
	public class PdfFont
	{
		internal readonly BaseFont Inner;

		internal PdfFont(BaseFont inner) { Inner = inner; }
	}

	public static class PdfFontFactory
	{
		public static PdfFont CreateFont(BaseFont fontProgram) => new PdfFont(fontProgram);
	}
}
