// Stand-in for Aspose.Email's Attachment and LinkedResource: a non-body part of a MimeKit
// message. Attachments are parts marked as attachments (or without a Content-Id); linked
// resources are inline parts with a Content-Id (images the HTML body refers to).
using System;
using System.IO;
using MimeKit;

namespace Aspose.Email
{
	public abstract class AttachmentBase : IDisposable
	{
		internal readonly MimeEntity Entity;
		private MemoryStream _stream;

		internal AttachmentBase(MimeEntity entity) { Entity = entity; }

		public Mime.ContentType ContentType => new Mime.ContentType(Entity.ContentType);
		public Mime.ContentDisposition ContentDisposition => Entity.ContentDisposition == null ? null : new Mime.ContentDisposition(Entity.ContentDisposition);
		public string ContentId => Entity.ContentId;

		/// <summary>The decoded content, read from its start on each access.</summary>
		public Stream ContentStream
		{
			get
			{
				if (_stream == null)
				{
					_stream = new MemoryStream();
					if (Entity is MimePart part) part.Content?.DecodeTo(_stream);
					else if (Entity is MessagePart message) message.Message?.WriteTo(_stream);
				}
				_stream.Position = 0;
				return _stream;
			}
		}

		internal string FileName => Entity.ContentDisposition?.FileName ?? Entity.ContentType.Name;

		internal byte[] GetBytes() => ((MemoryStream)ContentStream).ToArray();

		public void Dispose() { _stream?.Dispose(); _stream = null; }
	}

	public class Attachment : AttachmentBase
	{
		internal Attachment(MimeEntity entity) : base(entity) { }

		public string Name => FileName;
	}

	public class LinkedResource : AttachmentBase
	{
		internal LinkedResource(MimeEntity entity) : base(entity) { }
	}
}
