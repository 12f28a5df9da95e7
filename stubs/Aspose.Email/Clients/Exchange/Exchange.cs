// Stand-in for Aspose.Email.Clients.Exchange and .Exchange.WebService (EWSClient, IEWSClient and
// the mailbox and folder types): an Exchange Web Services client with the members the program
// calls, speaking EWS's SOAP to the address it is given: GetFolder for the mailbox's well-known
// folders (its own, or another's), FindFolder, CreateFolder, CreateItem with the message's MIME
// content, and the ExchangeImpersonation header. A user name and password go as HTTP Basic, a
// token (OAuthNetworkCredential) as Bearer. Requests go through HttpWebRequest, so the certificate
// check of ServicePointManager applies to them as to the program's own request. A folder's Uri is
// its EWS folder id. A refused request throws with its EWS response code and text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Aspose.Email.Clients;
using Aspose.Email.Mapi;

namespace Aspose.Email.Clients.Exchange
{
	public enum ItemChoice { PrimarySmtpAddress }

	public class ExchangeMailboxInfo
	{
		public string RootUri { get; internal set; }
		public string ContactsUri { get; internal set; }
		public string CalendarUri { get; internal set; }
		public string InboxUri { get; internal set; }
		public string SentItemsUri { get; internal set; }
		public string DraftsUri { get; internal set; }
		public string DeletedItemsUri { get; internal set; }
		public string OutboxUri { get; internal set; }
	}

	public class ExchangeFolderInfo
	{
		public string DisplayName { get; internal set; }
		public string Uri { get; internal set; }
	}

	public class ExchangeFolderInfoCollection : List<ExchangeFolderInfo>
	{
	}

	public class ExchangeFolderPermissionCollection
	{
	}
}

namespace Aspose.Email.Clients.Exchange.WebService
{
	public interface IEWSClient : IDisposable
	{
		int Timeout { get; set; }
		bool UseSlashAsFolderSeparator { get; set; }
		ExchangeMailboxInfo GetMailboxInfo();
		ExchangeMailboxInfo GetMailboxInfo(string mailbox);
		void ImpersonateUser(ItemChoice itemChoice, string address);
		void ResetImpersonation();
		ExchangeFolderInfo CreateFolder(string parentUri, string name);
		ExchangeFolderInfo CreateFolder(string parentUri, string name, ExchangeFolderPermissionCollection permissions, string folderClass);
		ExchangeFolderInfoCollection ListSubFolders(string folderUri);
		string AppendMessage(string folderUri, MapiMessage message, bool markAsSent);
		string CreateItem(string folderUri, MapiMessageItemBase item);
	}

	public static class EWSClient
	{
		public static IEWSClient GetEWSClient(string mailboxUri, ICredentials credentials) => new Client(mailboxUri, credentials);

		private sealed class Client : IEWSClient
		{
			private static readonly XNamespace S = "http://schemas.xmlsoap.org/soap/envelope/", T = "http://schemas.microsoft.com/exchange/services/2006/types",
				M = "http://schemas.microsoft.com/exchange/services/2006/messages";
			private static readonly string[] MailboxFolders = { "msgfolderroot", "contacts", "calendar", "inbox", "sentitems", "drafts", "deleteditems", "outbox" };
			private readonly Uri _url;
			private readonly string _authorization;
			private string _impersonated;

			internal Client(string url, ICredentials credentials)
			{
				_url = new Uri(url);
				NetworkCredential credential = credentials.GetCredential(_url, "Basic");
				_authorization = credentials is OAuthNetworkCredential ? "Bearer " + credential.Password : "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(
					(string.IsNullOrEmpty(credential.Domain) ? "" : credential.Domain + "\\") + credential.UserName + ":" + credential.Password));
			}

			public int Timeout { get; set; } = 100000;
			public bool UseSlashAsFolderSeparator { get; set; }

			public ExchangeMailboxInfo GetMailboxInfo() => GetMailboxInfo(null);

			public ExchangeMailboxInfo GetMailboxInfo(string mailbox)
			{
				string[] ids = Call("GetFolder", new XElement(M + "FolderShape", new XElement(T + "BaseShape", "IdOnly")), new XElement(M + "FolderIds",
					MailboxFolders.Select(name => new XElement(T + "DistinguishedFolderId", new XAttribute("Id", name),
						mailbox == null ? null : new XElement(T + "Mailbox", new XElement(T + "EmailAddress", mailbox))))))
					.Select(response => (string)response.Descendants(T + "FolderId").First().Attribute("Id")).ToArray();
				return new ExchangeMailboxInfo { RootUri = ids[0], ContactsUri = ids[1], CalendarUri = ids[2], InboxUri = ids[3], SentItemsUri = ids[4],
					DraftsUri = ids[5], DeletedItemsUri = ids[6], OutboxUri = ids[7] };
			}

			public void ImpersonateUser(ItemChoice itemChoice, string address) => _impersonated = address;

			public void ResetImpersonation() => _impersonated = null;

			public ExchangeFolderInfo CreateFolder(string parentUri, string name) => CreateFolder(parentUri, name, null, null);

			public ExchangeFolderInfo CreateFolder(string parentUri, string name, ExchangeFolderPermissionCollection permissions, string folderClass) =>
				Folders(Call("CreateFolder", new XElement(M + "ParentFolderId", FolderId(parentUri)), new XElement(M + "Folders", new XElement(T + "Folder",
					folderClass == null ? null : new XElement(T + "FolderClass", folderClass), new XElement(T + "DisplayName", name))))[0]).Single();

			public ExchangeFolderInfoCollection ListSubFolders(string folderUri)
			{
				ExchangeFolderInfoCollection folders = new ExchangeFolderInfoCollection();
				folders.AddRange(Folders(Call("FindFolder", new XAttribute("Traversal", "Shallow"), new XElement(M + "FolderShape", new XElement(T + "BaseShape", "Default")),
					new XElement(M + "ParentFolderIds", FolderId(folderUri)))[0]));
				return folders;
			}

			// The message's MIME content; sent, it is marked read and not a draft (PR_MESSAGE_FLAGS
			// 0x0E07), and it keeps its delivery time (PR_MESSAGE_DELIVERY_TIME 0x0E06).
			public string AppendMessage(string folderUri, MapiMessage message, bool markAsSent)
			{
				using MemoryStream mime = new MemoryStream();
				message.WriteMime(mime);
				XElement Property(string tag, string type, string value) => new XElement(T + "ExtendedProperty",
					new XElement(T + "ExtendedFieldURI", new XAttribute("PropertyTag", tag), new XAttribute("PropertyType", type)), new XElement(T + "Value", value));
				return (string)Call("CreateItem", new XAttribute("MessageDisposition", "SaveOnly"), new XElement(M + "SavedItemFolderId", FolderId(folderUri)),
					new XElement(M + "Items", new XElement(T + "Message", new XElement(T + "MimeContent", Convert.ToBase64String(mime.ToArray())),
						Property("0x0E07", "Integer", markAsSent ? "1" : "8"),
						message.DeliveryTime.Year < 1601 ? null : Property("0x0E06", "SystemTime", message.DeliveryTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")))))
					[0].Descendants(T + "ItemId").First().Attribute("Id");
			}

			/// <summary>Contacts are not saved by the program's jobs.</summary>
			public string CreateItem(string folderUri, MapiMessageItemBase item) => throw new NotSupportedException("Only messages are saved to Exchange here.");

			public void Dispose() { }

			private static XElement FolderId(string uri) => new XElement(T + "FolderId", new XAttribute("Id", uri));

			private static IEnumerable<ExchangeFolderInfo> Folders(XElement response) => response.Descendants(T + "Folder").Select(folder =>
				new ExchangeFolderInfo { DisplayName = (string)folder.Element(T + "DisplayName"), Uri = (string)folder.Element(T + "FolderId").Attribute("Id") });

			// Posts the operation and returns its response messages; throws on the first refused one.
			private List<XElement> Call(string operation, params object[] content)
			{
				XElement header = new XElement(S + "Header", new XElement(T + "RequestServerVersion", new XAttribute("Version", "Exchange2013")),
					_impersonated == null ? null : new XElement(T + "ExchangeImpersonation", new XElement(T + "ConnectingSID", new XElement(T + "PrimarySmtpAddress", _impersonated))));
				byte[] body = Encoding.UTF8.GetBytes(new XElement(S + "Envelope", new XAttribute(XNamespace.Xmlns + "s", S), new XAttribute(XNamespace.Xmlns + "m", M),
					new XAttribute(XNamespace.Xmlns + "t", T), header, new XElement(S + "Body", new XElement(M + operation, content))).ToString());
#pragma warning disable SYSLIB0014
				HttpWebRequest request = WebRequest.CreateHttp(_url);
#pragma warning restore SYSLIB0014
				request.Method = "POST";
				request.ContentType = "text/xml; charset=utf-8";
				request.Timeout = request.ReadWriteTimeout = Timeout;
				request.Headers[HttpRequestHeader.Authorization] = _authorization;
				using (Stream stream = request.GetRequestStream())
					stream.Write(body, 0, body.Length);
				XDocument answer;
				using (WebResponse response = request.GetResponse())
				using (Stream stream = response.GetResponseStream())
					answer = XDocument.Load(stream);
				List<XElement> messages = answer.Descendants().Where(e => e.Attribute("ResponseClass") != null).ToList();
				XElement refused = messages.FirstOrDefault(m => (string)m.Attribute("ResponseClass") == "Error");
				if (refused != null)
					throw new InvalidOperationException(operation + " failed: " + (string)refused.Element(M + "ResponseCode") + ": " + (string)refused.Element(M + "MessageText"));
				return messages;
			}
		}
	}
}
