// Stand-in for Aspose.Email.Clients.Exchange and .Exchange.WebService (EWSClient, IEWSClient and
// the mailbox and folder types): surface only; the Exchange (EWS) client comes with the Exchange
// upload issue.
using System;
using System.Collections.Generic;
using System.Net;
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
		public static IEWSClient GetEWSClient(string mailboxUri, ICredentials credentials) => throw new NotImplementedException("Exchange upload issue");
	}
}
