// Stand-in for Aspose.Email.Mime.ContentType and ContentDisposition: the Content-Type and
// Content-Disposition of a MimeKit body part, read-only.
using System;

namespace Aspose.Email.Mime
{
	public class ContentType
	{
		internal ContentType(MimeKit.ContentType type) { Name = type.Name; MediaType = type.MimeType; }

		public string Name { get; }
		public string MediaType { get; }
	}

	public class ContentDisposition
	{
		internal ContentDisposition(MimeKit.ContentDisposition disposition)
		{
			FileName = disposition.FileName;
			ModificationDate = disposition.ModificationDate?.UtcDateTime;
		}

		public string FileName { get; }
		public DateTime? ModificationDate { get; }
	}
}
