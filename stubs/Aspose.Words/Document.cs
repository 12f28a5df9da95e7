// Stand-in for Aspose.Words' Document, DocumentBuilder, SaveFormat and SaveOutputParameters:
// an HTML or plain-text document, or images put in with DocumentBuilder, saved as PDF through
// iTextSharp.LGPLv2.Core (HTML through its HtmlWorker, shared with the iText7 stand-in's
// HtmlPdf). Word, RTF and other binary documents are read by no served package: loading one
// throws NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Words.Loading;
using Aspose.Words.Saving;
using iText.Html2pdf;
using Image = iTextSharp.text.Image;
using Paragraph = iTextSharp.text.Paragraph;

namespace Aspose.Words
{
	public enum SaveFormat { Pdf }

	public class Document
	{
		private readonly string html, text, baseDir;
		private readonly LoadOptions options;
		internal readonly List<Image> Images = new List<Image>();

		/// <summary>An empty document; it saves as one blank page.</summary>
		public Document() { }

		/// <summary>Relative image paths of an HTML file are taken from the file's folder.</summary>
		public Document(string fileName) : this(File.ReadAllBytes(fileName), null, Path.GetDirectoryName(Path.GetFullPath(fileName))) { }

		/// <summary>
		/// The whole stream is the document: a seekable one is read from its start. The stream is
		/// left open. Relative image paths are taken from a file stream's folder, else the current one.
		/// </summary>
		public Document(Stream stream, LoadOptions loadOptions)
			: this(ReadAll(stream), loadOptions, stream is FileStream file ? Path.GetDirectoryName(Path.GetFullPath(file.Name)) : Directory.GetCurrentDirectory()) { }

		private Document(byte[] data, LoadOptions loadOptions, string baseDir)
		{
			bool utf16 = data.Length > 1 && (data[0] == 0xFF && data[1] == 0xFE || data[0] == 0xFE && data[1] == 0xFF);
			if (!utf16 && (Array.IndexOf(data, (byte)0, 0, Math.Min(data.Length, 4096)) >= 0 || Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 5)) == "{\\rtf"))
				throw new NotSupportedException("Aspose.Words stand-in: Word, RTF and other binary documents cannot be converted here; only HTML and plain text can.");
			options = loadOptions;
			this.baseDir = baseDir;
			string content = new StreamReader(new MemoryStream(data), loadOptions?.Encoding ?? Encoding.UTF8, true).ReadToEnd();
			if (Regex.IsMatch(content, @"<\s*(html|body|!doctype\s+html)\b", RegexOptions.IgnoreCase))
				html = content;
			else
				text = content;
		}

		private static byte[] ReadAll(Stream stream)
		{
			if (stream.CanSeek)
				stream.Position = 0;
			var buffer = new MemoryStream();
			stream.CopyTo(buffer);
			return buffer.ToArray();
		}

		/// <summary>Writes the document as an A4 PDF: the HTML or text first, then each inserted image.</summary>
		public SaveOutputParameters Save(string fileName, SaveFormat saveFormat)
		{
			using (var output = new FileStream(fileName, FileMode.Create, FileAccess.Write))
			{
				HtmlPdf.Write(output, true, doc =>
				{
					if (html != null)
						HtmlPdf.AddHtml(doc, html, LoadImage);
					if (text != null)
						doc.Add(new Paragraph(text));
					foreach (Image image in Images)
						doc.Add(HtmlPdf.Fit(image, doc));
				});
			}
			return new SaveOutputParameters();
		}

		/// <summary>
		/// Each image of the HTML first goes to the load options' callback; unless it provides the
		/// data, the image is loaded as the source says.
		/// </summary>
		private Image LoadImage(string src)
		{
			var args = new ResourceLoadingArgs(ResourceType.Image, src);
			if (options?.ResourceLoadingCallback?.ResourceLoading(args) == ResourceLoadingAction.UserProvided)
				return args.Data == null ? null : Image.GetInstance(args.Data);
			return HtmlPdf.LoadImage(src, baseDir);
		}
	}

	public class DocumentBuilder
	{
		private readonly Document document;

		public DocumentBuilder(Document doc) { document = doc; }

		/// <summary>Reads the image now (a file that is no image throws here) and adds it to the document.</summary>
		public void InsertImage(string fileName) { document.Images.Add(Image.GetInstance(File.ReadAllBytes(fileName))); }
	}
}

namespace Aspose.Words.Saving
{
	/// <summary>What Document.Save returns; this project reads nothing from it.</summary>
	public class SaveOutputParameters { }
}
