// Stand-in for Aspose.Email.Clients.Imap (ImapClient, ImapFolderInfo): hands on to MailKit's
// ImapClient. The constructor only keeps the account; the connection is opened (with the
// SecurityOptions and Timeout set by then) and authenticated on first use.
using System;
using MailKit;
using MailKit.Security;

namespace Aspose.Email.Clients.Imap
{
	public class ImapFolderInfo
	{
		internal ImapFolderInfo(IMailFolder folder) { Folder = folder; }

		internal IMailFolder Folder { get; }
	}

	public class ImapClient : IDisposable
	{
		private readonly MailKit.Net.Imap.ImapClient _imap = new MailKit.Net.Imap.ImapClient();
		private readonly string _host;
		private readonly int _port;
		private readonly string _user;
		private readonly string _password;
		private IMailFolder _current;

		private sealed class Connection : IConnection
		{
		}

		public ImapClient(string host, int port, string username, string password)
		{
			_host = host;
			_port = port;
			_user = username;
			_password = password;
		}

		/// <summary>Milliseconds.</summary>
		public int Timeout { get => _imap.Timeout; set => _imap.Timeout = value; }
		public SecurityOptions SecurityOptions { get; set; }
		/// <summary>OAuth 2 access token; when set it is used instead of the password.</summary>
		public string AccessToken { get; set; }

		/// <summary>Opens and authenticates the connection if it is not yet.</summary>
		public IConnection CurrentConnection
		{
			get
			{
				Connected();
				return new Connection();
			}
		}

		public string Delimiter => Connected().Inbox.DirectorySeparator.ToString();
		public ImapFolderInfo CurrentFolder => _current == null ? null : new ImapFolderInfo(_current);

		public bool ExistFolder(string path)
		{
			try
			{
				Connected().GetFolder(path);
				return true;
			}
			catch (FolderNotFoundException)
			{
				return false;
			}
		}

		public void CreateFolder(string path)
		{
			MailKit.Net.Imap.ImapClient imap = Connected();
			int cut = path.LastIndexOf(imap.Inbox.DirectorySeparator);
			IMailFolder parent = cut < 0 ? imap.GetFolder(imap.PersonalNamespaces[0]) : imap.GetFolder(path.Substring(0, cut));
			parent.Create(path.Substring(cut + 1), true);
		}

		public void SelectFolder(string path)
		{
			IMailFolder folder = Connected().GetFolder(path);
			folder.Open(FolderAccess.ReadWrite);
			_current = folder;
		}

		/// <summary>Appends the message to the folder; returns its UID when the server reports one.</summary>
		public string AppendMessages(string folderPath, MailMessage message) =>
			Connected().GetFolder(folderPath).Append(message.Message)?.ToString();

		public void Dispose()
		{
			if (_imap.IsConnected)
				_imap.Disconnect(true);
			_imap.Dispose();
		}

		private MailKit.Net.Imap.ImapClient Connected()
		{
			if (!_imap.IsConnected)
				_imap.Connect(_host, _port, SecurityOptions == SecurityOptions.SSLImplicit ? SecureSocketOptions.SslOnConnect
					: SecurityOptions == SecurityOptions.SSLExplicit ? SecureSocketOptions.StartTls : SecureSocketOptions.Auto);
			if (!_imap.IsAuthenticated)
			{
				if (string.IsNullOrEmpty(AccessToken))
					_imap.Authenticate(_user, _password);
				else
					_imap.Authenticate(new SaslMechanismOAuth2(_user, AccessToken));
			}
			return _imap;
		}
	}
}
