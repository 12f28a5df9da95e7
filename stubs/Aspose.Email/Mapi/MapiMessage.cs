// Stand-in for Aspose.Email.Mapi's MapiMessage and its parts: the MAPI view of a MailMessage
// (subject, bodies, sender, recipients, dates, attachments with the inline ones marked). It
// keeps the MailMessage it came from, which is what a store (PersonalStorage) writes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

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
		private readonly AttachmentBase _attachment;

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
