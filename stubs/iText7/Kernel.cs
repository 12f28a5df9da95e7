// Stand-in for iText 7's kernel (iText.Kernel.Pdf and its Canvas, Extgstate and Filespec parts):
// the members MailExporter.EmlAndPdf.cs calls to read a PDF, stamp it, draw on its pages and embed
// files in it. All of it hands on to iTextSharp.LGPLv2.Core (PdfReader, PdfStamper,
// PdfContentByte, PdfGState, PdfFileSpecification).
using System.IO;
using iTextSharp.text;
using S = iTextSharp.text.pdf;

namespace iText.Kernel.Pdf
{
	public class PdfReader
	{
		internal readonly S.PdfReader Inner;

		public PdfReader(string filename) { Inner = new S.PdfReader(filename); }
	}

	public class PdfVersion
	{
		// iTextSharp writes file headers up to PDF 1.7, so a 2.0 request gets 1.7, the newest it has.
		public static readonly PdfVersion PDF_2_0 = new PdfVersion(S.PdfWriter.VERSION_1_7);

		internal readonly char Header;

		private PdfVersion(char header) { Header = header; }
	}

	public class WriterProperties
	{
		internal PdfVersion Version;

		public WriterProperties SetPdfVersion(PdfVersion version) { Version = version; return this; }
	}

	public class PdfWriter
	{
		internal readonly Stream Output;
		internal readonly WriterProperties Properties;

		public PdfWriter(string filename) : this(filename, new WriterProperties()) { }

		public PdfWriter(string filename, WriterProperties properties)
		{
			Output = new FileStream(filename, FileMode.Create, FileAccess.Write);
			Properties = properties;
		}
	}

	/// <summary>A PDF opened from a reader and written to a writer: a stamper over the read file.</summary>
	public class PdfDocument : System.IDisposable
	{
		internal readonly S.PdfStamper Stamper;
		private bool closed;

		public PdfDocument(PdfReader reader, PdfWriter writer)
		{
			Stamper = new S.PdfStamper(reader.Inner, writer.Output, writer.Properties.Version?.Header ?? '\0');
		}

		public int GetNumberOfPages() => Stamper.Reader.NumberOfPages;

		public PdfPage GetPage(int pageNum) => new PdfPage(this, pageNum);

		public PdfPage GetFirstPage() => GetPage(1);

		/// <summary>The size iText 7 gives new pages (A4 unless set), not the size of a page in the file.</summary>
		public Rectangle GetDefaultPageSize() => PageSize.A4;

		public void AddFileAttachment(string key, Filespec.PdfFileSpec fs) => Stamper.AddFileAttachment(key, fs.Inner);

		/// <summary>Writes the result, closes the output file and releases the source file; once only.</summary>
		public void Close()
		{
			if (closed)
				return;
			closed = true;
			Stamper.Close();
			Stamper.Reader.Close();
		}

		public void Dispose() => Close();
	}

	public class PdfPage
	{
		internal readonly PdfDocument Document;
		internal readonly int Number;

		internal PdfPage(PdfDocument document, int number) { Document = document; Number = number; }

		/// <summary>Content for this stream is drawn beneath the page's existing content.</summary>
		public S.PdfContentByte NewContentStreamBefore() => Document.Stamper.GetUnderContent(Number);
	}

	public class PdfResources { }
}

namespace iText.Kernel.Pdf.Filespec
{
	public class PdfFileSpec
	{
		internal readonly S.PdfFileSpecification Inner;

		private PdfFileSpec(S.PdfFileSpecification inner) { Inner = inner; }

		public static PdfFileSpec CreateEmbeddedFileSpec(PdfDocument doc, byte[] fileStore, string description, string fileDisplay,
			S.PdfName mimeType, S.PdfDictionary fileParameter, S.PdfName afRelationship)
		{
			// With the bytes given, the file path is not read; the name is passed for it.
			S.PdfFileSpecification fs = S.PdfFileSpecification.FileEmbedded(doc.Stamper.Writer, fileDisplay, fileDisplay, fileStore,
				mimeType == null ? null : S.PdfName.DecodeName(mimeType.ToString()), fileParameter, S.PdfStream.DEFAULT_COMPRESSION);
			fs.SetUnicodeFileName(fileDisplay, true);
			if (description != null)
				fs.AddDescription(description, true);
			if (afRelationship != null)
				fs.Put(new S.PdfName("AFRelationship"), afRelationship);
			return new PdfFileSpec(fs);
		}
	}
}

namespace iText.Kernel.Pdf.Canvas
{
	public class PdfCanvas
	{
		internal readonly S.PdfContentByte Content;

		public PdfCanvas(S.PdfContentByte contentStream, PdfResources resources, PdfDocument document) { Content = contentStream; }

		/// <summary>A canvas drawing over the page's existing content.</summary>
		public PdfCanvas(PdfPage page) : this(page.Document.Stamper.GetOverContent(page.Number), null, page.Document) { }

		public PdfCanvas SetFillColor(BaseColor color) { Content.SetColorFill(color); return this; }

		public PdfCanvas SaveState() { Content.SaveState(); return this; }

		public PdfCanvas RestoreState() { Content.RestoreState(); return this; }

		public PdfCanvas SetExtGState(Extgstate.PdfExtGState extGState) { Content.SetGState(extGState.Inner); return this; }
	}
}

namespace iText.Kernel.Pdf.Extgstate
{
	public class PdfExtGState
	{
		internal readonly S.PdfGState Inner = new S.PdfGState();

		public PdfExtGState SetFillOpacity(float fillOpacity) { Inner.FillOpacity = fillOpacity; return this; }
	}
}

namespace iText.Kernel.Colors
{
	public static class ColorConstants
	{
		public static readonly BaseColor RED = BaseColor.Red;
	}
}
