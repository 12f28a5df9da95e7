// Stand-in for iText 7's pdfHTML (iText.Html2pdf): HTML to PDF through iTextSharp.LGPLv2.Core's
// own HTML parser (HtmlWorker), which knows the plain tags (text, headings, lists, tables,
// images, links) and little CSS. HtmlPdf is shared with the Aspose.Words stand-in.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.util;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;

namespace iText.Html2pdf
{
	public class ConverterProperties { }

	public static class HtmlConverter
	{
		/// <summary>
		/// Reads the HTML (UTF-8 unless a byte order mark says otherwise) and writes it as PDF.
		/// The PDF stream is closed at the end, as iText 7 closes it; relative image paths are
		/// taken from the current folder.
		/// </summary>
		public static void ConvertToPdf(Stream htmlStream, Stream pdfStream, ConverterProperties converterProperties)
		{
			string html = new StreamReader(htmlStream, Encoding.UTF8, true).ReadToEnd();
			string baseDir = Directory.GetCurrentDirectory();
			HtmlPdf.Write(pdfStream, true, doc => HtmlPdf.AddHtml(doc, html, src => HtmlPdf.LoadImage(src, baseDir)));
		}
	}

	internal static class HtmlPdf
	{
		private static readonly HttpClient http = new HttpClient();

		/// <summary>Writes an A4 PDF filled by fill; a document left empty gets one blank page.</summary>
		internal static void Write(Stream output, bool closeStream, Action<Document> fill)
		{
			var doc = new Document(PageSize.A4, 36, 36, 36, 36);
			PdfWriter writer = PdfWriter.GetInstance(doc, output);
			writer.CloseStream = closeStream;
			doc.Open();
			fill(doc);
			if (writer.PageNumber == 1)
				writer.PageEmpty = false;
			doc.Close();
		}

		/// <summary>
		/// Adds the HTML's body to doc. The head, style and script blocks and comments are left out,
		/// so their text is not printed; an image that loadImage cannot give (null or error) is left out.
		/// Empty attributes (border="") are dropped, as HtmlWorker fails on their missing numbers.
		/// </summary>
		internal static void AddHtml(Document doc, string html, Func<string, Image> loadImage)
		{
			html = Regex.Replace(html, @"<(head|style|script|title)\b.*?</\1\s*>|<!--.*?-->", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			html = Regex.Replace(html, "<[^>]+>", tag => Regex.Replace(tag.Value, @"\s[\w:-]+=""""", ""));
			new Worker(doc, loadImage).Parse(new StringReader(html));
		}

		/// <summary>Scales an image down to the page's writing area when it is larger.</summary>
		internal static Image Fit(Image image, Document doc)
		{
			float width = doc.PageSize.Width - doc.LeftMargin - doc.RightMargin, height = doc.PageSize.Height - doc.TopMargin - doc.BottomMargin;
			if (image.Width > width || image.Height > height)
				image.ScaleToFit(width, height);
			return image;
		}

		/// <summary>
		/// Loads an image source: a data: URI, an http(s) address, a file: URI or a path (relative
		/// ones from baseDir). Other schemes (such as cid:) give null.
		/// </summary>
		internal static Image LoadImage(string src, string baseDir)
		{
			if (src.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
			{
				int comma = src.IndexOf(',');
				string data = src.Substring(comma + 1);
				return Image.GetInstance(src.Substring(0, comma).EndsWith(";base64", StringComparison.OrdinalIgnoreCase)
					? Convert.FromBase64String(data) : Encoding.UTF8.GetBytes(Uri.UnescapeDataString(data)));
			}
			if (!Uri.TryCreate(src, UriKind.Absolute, out Uri uri))
				return Image.GetInstance(File.ReadAllBytes(Path.Combine(baseDir, Uri.UnescapeDataString(src))));
			if (uri.IsFile)
				return Image.GetInstance(File.ReadAllBytes(uri.LocalPath));
			if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
				return Image.GetInstance(http.GetByteArrayAsync(uri).GetAwaiter().GetResult());
			return null;
		}

		private sealed class Worker : HtmlWorker, IImageProvider
		{
			private readonly Document doc;
			private readonly Func<string, Image> loadImage;
			private Image image;

			internal Worker(Document doc, Func<string, Image> loadImage) : base(doc)
			{
				this.doc = doc;
				this.loadImage = loadImage;
				InterfaceProps = new NullValueDictionary<string, object> { ["img_provider"] = this };
			}

			public override void StartElement(string tag, INullValueDictionary<string, string> h)
			{
				if (string.Equals(tag, "img", StringComparison.OrdinalIgnoreCase))
				{
					try { image = h["src"] == null ? null : loadImage(h["src"]); }
					catch (Exception) { image = null; }
					if (image == null)
						return;
					Fit(image, doc);
				}
				// A table wider than the writing area is fitted to it (HtmlWorker would drop it).
				else if (string.Equals(tag, "table", StringComparison.OrdinalIgnoreCase) && float.TryParse(h["width"], out float width)
					&& width > doc.PageSize.Width - doc.LeftMargin - doc.RightMargin)
					h["width"] = "100%";
				base.StartElement(tag, h);
			}

			public Image GetImage(string src, INullValueDictionary<string, string> h, ChainedProperties cprops, IDocListener doc) => image;
		}
	}
}
