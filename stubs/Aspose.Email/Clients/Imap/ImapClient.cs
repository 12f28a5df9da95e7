// Stand-in for Aspose.Email.Clients.Imap (ImapClient, ImapFolderInfo): hands on to MailKit's
// ImapClient. The constructor only keeps the account; setting SecurityOptions (the callers set it
// last, after Timeout) opens the connection in that mode, and the account signs in on first use
// (CurrentConnection or any command). Auto speaks TLS at once where the server does, else STARTTLS
// when offered. A self-signed server certificate is accepted only with MBX_IMAP_ACCEPT_SELF_SIGNED=1.
// A failed TLS start is reported as the callers look for it: a refused certificate as "server
// identification", anything else as "secure connection".
using System;
using System.Net.Security;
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
		private SecurityOptions _security;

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
		public SecurityOptions SecurityOptions
		{
			get => _security;
			set
			{
				_security = value;
				if (!_imap.IsConnected)
					Open();
			}
		}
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
				Open();
			if (!_imap.IsAuthenticated)
			{
				if (string.IsNullOrEmpty(AccessToken))
					_imap.Authenticate(_user, _password);
				else
					_imap.Authenticate(new SaslMechanismOAuth2(_user, AccessToken));
			}
			return _imap;
		}

		private void Open()
		{
			bool seen = false;
			SslPolicyErrors refused = SslPolicyErrors.None;
			_imap.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
			{
				seen = true;
				bool selfSigned = errors == SslPolicyErrors.RemoteCertificateChainErrors && certificate.Subject == certificate.Issuer
					&& Environment.GetEnvironmentVariable("MBX_IMAP_ACCEPT_SELF_SIGNED") == "1";
				refused = selfSigned ? SslPolicyErrors.None : errors;
				return refused == SslPolicyErrors.None;
			};
			try
			{
				try
				{
					_imap.Connect(_host, _port, _security == SecurityOptions.SSLExplicit ? SecureSocketOptions.StartTls : SecureSocketOptions.SslOnConnect);
				}
				catch (SslHandshakeException) when (_security == SecurityOptions.Auto && !seen)
				{
					// No TLS at once on this port: a plain one.
					_imap.Connect(_host, _port, SecureSocketOptions.StartTlsWhenAvailable);
				}
			}
			catch (SslHandshakeException e) when (refused != SslPolicyErrors.None)
			{
				throw new System.Security.Authentication.AuthenticationException("Server identification failed: its certificate was not accepted (" + refused + ").", e);
			}
			catch (Exception e) when (e is SslHandshakeException || e is NotSupportedException)
			{
				throw new System.Security.Authentication.AuthenticationException("A secure connection could not be established: " + e.Message, e);
			}
		}
	}
}
