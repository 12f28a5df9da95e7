// Stand-in for Syncfusion.Pdf's PdfDocument and PdfDocumentBase.Merge: real merging of whole
// PDFs, handed on to iTextSharp.LGPLv2.Core (PdfReader, PdfCopy).
using System.Collections.Generic;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Syncfusion.Pdf
{
	public abstract class PdfDocumentBase
	{
		internal readonly List<byte[]> Sources = new List<byte[]>();

		/// <summary>
		/// Appends the pages of each source (a stream holding a whole PDF, read from its current
		/// position and left open) to dest. Each source is opened here, so one that is no PDF,
		/// or is locked against copying, throws now and leaves dest as it was.
		/// </summary>
		public static PdfDocumentBase Merge(PdfDocumentBase dest, params object[] sourceDocuments)
		{
			var read = new List<byte[]>();
			foreach (Stream source in sourceDocuments)
			{
				var buffer = new MemoryStream();
				source.CopyTo(buffer);
				var reader = new PdfReader(buffer.ToArray());
				bool locked = reader.IsEncrypted() && !reader.IsOpenedWithFullPermissions;
				reader.Close();
				if (locked)
					throw new IOException("The PDF is encrypted and may not be copied.");
				read.Add(buffer.ToArray());
			}
			dest.Sources.AddRange(read);
			return dest;
		}
	}

	public class PdfDocument : PdfDocumentBase
	{
		/// <summary>Writes all merged pages, in merge order, as one PDF; the stream is left open.</summary>
		public void Save(Stream stream)
		{
			var doc = new Document();
			var copy = new PdfCopy(doc, stream) { CloseStream = false };
			doc.Open();
			foreach (byte[] source in Sources)
			{
				var reader = new PdfReader(source);
				for (int i = 1; i <= reader.NumberOfPages; i++)
					copy.AddPage(copy.GetImportedPage(reader, i));
				copy.FreeReader(reader);
				reader.Close();
			}
			doc.Close();
		}

		public void Close() { Sources.Clear(); }
	}
}
