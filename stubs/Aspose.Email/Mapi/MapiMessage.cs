// Stand-in for Aspose.Email.Mapi's MapiMessage and its parts: the MAPI view of a MailMessage
// (subject, bodies, sender, recipients, dates, attachments with the inline ones marked). It
// keeps the MailMessage it came from, which is what a store (PersonalStorage) writes, and what the
// Exchange client sends as MIME, less the attachments taken out of Attachments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace Aspose.Email.Mapi
{
	public enum BodyContentType { PlainText, Html }

	public class MapiConversionOptions
	{
		private MapiConversionOptions() { }

		public static MapiConversionOptions UnicodeFormat => new MapiConversionOptions();
	}

	/// <summary>Base of the MAPI items (messages, contacts).</summary>
	public abstract class MapiMessageItemBase : IDisposable
	{
		public string MessageClass { get; set; }
		public string Subject { get; set; }
		public string Body { get; set; }

		public virtual void Dispose() { }
	}

	public class MapiMessage : MapiMessageItemBase
	{
		internal MailMessage Source { get; private set; }

		public static MapiMessage FromMailMessage(MailMessage message, MapiConversionOptions options)
		{
			MailAddress from = message.From;
			return new MapiMessage
			{
				Source = message,
				MessageClass = "IPM.Note",
				Subject = message.Subject,
				Body = message.Body,
				BodyHtml = message.HtmlBody,
				BodyType = message.BodyType,
				SenderName = from?.DisplayName,
				SenderEmailAddress = from?.Address,
				DisplayTo = DisplayList(message.To),
				DisplayCc = DisplayList(message.CC),
				DeliveryTime = message.Date,
				ClientSubmitTime = message.Date,
				Recipients = new MapiRecipientCollection(message.To.Concat(message.CC).Concat(message.Bcc).Select(a => new MapiRecipient { EmailAddress = a.Address })),
				Attachments = message.Attachments.Select(a => new MapiAttachment(a, false)).Concat(message.LinkedResources.Select(r => new MapiAttachment(r, true))).ToList(),
			};
		}

		private static string DisplayList(MailAddressCollection addresses) =>
			string.Join("; ", addresses.Select(a => a.DisplayName.Length > 0 ? a.DisplayName : a.Address));

		public string BodyHtml { get; private set; }
		/// <summary>Messages converted from MIME carry no RTF body.</summary>
		public string BodyRtf => null;
		public BodyContentType BodyType { get; private set; }
		public string SenderName { get; private set; }
		public string SenderEmailAddress { get; private set; }
		public string DisplayTo { get; private set; }
		public string DisplayCc { get; private set; }
		/// <summary>PR_DISPLAY_NAME; a message converted from MIME has none.</summary>
		public string DisplayName => null;
		public DateTime DeliveryTime { get; set; }
		public DateTime ClientSubmitTime { get; set; }
		public MapiRecipientCollection Recipients { get; private set; }
		public List<MapiAttachment> Attachments { get; private set; }

		/// <summary>The typed item of this message; a converted mail message is its own item.</summary>
		public MapiMessageItemBase ToMapiMessageItem() => this;

		/// <summary>Writes the message as MIME: the MailMessage it came from, less the attachments taken
		/// out of Attachments.</summary>
		internal void WriteMime(Stream stream)
		{
			HashSet<MimeEntity> dropped = Source.Attachments.Concat<AttachmentBase>(Source.LinkedResources).Select(a => a.Entity)
				.Except(Attachments.Select(a => a._attachment.Entity)).ToHashSet();
			if (dropped.Count == 0)
			{
				Source.Message.WriteTo(stream);
				return;
			}
			MimeMessage copy = new MimeMessage();
			copy.Headers.Clear();
			foreach (Header header in Source.Message.Headers.Where(h => !h.Field.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)))
				copy.Headers.Add(header.Clone());
			copy.Body = Without(Source.Message.Body, dropped);
			copy.WriteTo(stream);
		}

		private static MimeEntity Without(MimeEntity entity, HashSet<MimeEntity> dropped)
		{
			if (!(entity is Multipart multipart))
				return entity;
			Multipart copy = new Multipart(multipart.ContentType.MediaSubtype);
			foreach (MimeEntity part in multipart.Where(p => !dropped.Contains(p)))
				copy.Add(Without(part, dropped));
			return copy;
		}
	}

	public class MapiRecipient
	{
		public string EmailAddress { get; internal set; }
	}

	public class MapiRecipientCollection : List<MapiRecipient>
	{
		internal MapiRecipientCollection(IEnumerable<MapiRecipient> recipients) : base(recipients) { }
	}

	/// <summary>An attachment of the message; the HTML body's linked resources are inline attachments.</summary>
	public class MapiAttachment
	{
		internal readonly AttachmentBase _attachment;

		internal MapiAttachment(AttachmentBase attachment, bool isInline)
		{
			_attachment = attachment;
			IsInline = isInline;
		}

		public string LongFileName => _attachment.FileName;
		public string DisplayName => _attachment.FileName;
		public string FileName => _attachment.FileName;
		public bool IsInline { get; }

		public void Save(string path) => File.WriteAllBytes(path, _attachment.GetBytes());
	}
}
