/*
 * Keeps one process-wide Exchange Web Services session, built with Aspose.Email, and uses it to
 * find or create mailbox folders and to write messages and contacts into them. SignIn builds the
 * client from ExchangeSettings, may impersonate a target mailbox, and stores the folder URIs that
 * the Ensure methods start from. Reset undoes all of that. Resolved folder paths go into a shared
 * cache, which is emptied whenever the mailbox changes. Writes retry by matching exception text:
 * auth failures re-run SignIn and transient ones back off. TryGetAdminMailboxes posts a raw SOAP
 * request outside the session, and the ServicePointManager certificate and TLS settings are
 * changed and later restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Mapi;

namespace MacMBoxExport
{
    public static class ExchangeSrv
    {
        /// <summary>
        /// The one shared client. Null means not signed in, and every public folder or write method
        /// checks it first.
        /// </summary>
        private static IEWSClient _client;
        /// <summary>
        /// Folder URIs taken from the mailbox info at sign-in or in SelectTargetMailbox. They are
        /// the starting points for EnsureFolderPath, EnsureContactsFolder and EnsureCalendarFolder,
        /// and Reset nulls them.
        /// </summary>
        private static string _rootUri;
        private static string _contactsUri;
        private static string _calendarUri;
        /// <summary>
        /// The full mailbox info is kept so that EnsureWellKnownFolderPath can reach the Inbox,
        /// Sent Items, Drafts, Deleted Items and Outbox URIs without another server call.
        /// </summary>
        private static ExchangeMailboxInfo _mailboxInfo;
        /// <summary>
        /// True while this class has replaced the global certificate callback. It stops a second
        /// hook from wrapping the first, and it tells ReleaseCertificateCallback whether there is
        /// anything to restore.
        /// </summary>
        private static bool _certificateCallbackHooked;
        /// <summary>
        /// The callback that was installed before the hook; it is put back on release.
        /// </summary>
        private static RemoteCertificateValidationCallback _savedCertificateCallback;
        /// <summary>
        /// The same pairing for ServicePointManager.SecurityProtocol. The flag marks that
        /// EnableModernTlsProtocols changed it, and the saved value is what RestoreTlsPolicy writes
        /// back.
        /// </summary>
        private static bool _tlsPolicyTouched;
        private static SecurityProtocolType _savedSecurityProtocol;
        /// <summary>
        /// Readable reason from the last failed SignIn or TryGetAdminMailboxes. It is cleared at
        /// the start of each attempt.
        /// </summary>
        private static string _lastSignInError;
        /// <summary>
        /// Guards only the folder path cache. The other static fields are read and written without
        /// it.
        /// </summary>
        private static readonly object _syncRoot = new object();
        /// <summary>
        /// Maps "baseLabel/part1/part2" to the folder URI found or created for that path, ignoring
        /// case. For example, "Contacts/Export/Batch" maps to the URI of the Batch folder under
        /// Contacts.
        /// </summary>
        private static readonly Dictionary<string, string> _folderPathCache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Set by SignIn and TryGetAdminMailboxes through DescribeSignInError, so callers can show
        /// why a false result happened.
        /// </summary>
        public static string LastSignInError
        {
            get { return _lastSignInError; }
            private set { _lastSignInError = value; }
        }

        public static IEWSClient Client
        {
            get { return _client; }
        }

        /// <summary>
        /// Signed in only means a client object exists; it does not check that the server session
        /// is still valid.
        /// </summary>
        public static bool IsSignedIn
        {
            get { return _client != null; }
        }

        public static string RootUri
        {
            get { return _rootUri; }
        }

        /// <summary>
        /// Returns false instead of throwing, with the reason in LastSignInError; settings are kept
        /// so the call can be repeated. The write methods also call it after an auth failure, which
        /// replaces the client in the middle of a run.
        /// </summary>
        public static bool SignIn()
        {
            // Cleared first so that a stale message from an earlier attempt never survives a
            // successful sign-in.
            LastSignInError = null;

            try
            {
                // Disposes any earlier client and undoes earlier certificate and TLS changes, but
                // keeps ExchangeSettings. A repeat sign-in therefore starts clean with the same
                // configuration.
                Reset(true);

                string serviceUrl = ExchangeSettings.Url;
                if (String.IsNullOrWhiteSpace(serviceUrl))
                    throw new InvalidOperationException("Exchange Web Service URL is empty.");

                // The certificate hook and the TLS flags go in before the client is built, so the
                // mailbox info request below already runs under them.
                HookCertificateCallback();
                EnableModernTlsProtocols();
                _client = CreateClient(serviceUrl);
                ConfigureClient();

                // This step also impersonates when ExchangeSettings.TargetMailbox names another
                // mailbox.
                ExchangeMailboxInfo mailboxInfo = GetMailboxInfoForRun();
                if (mailboxInfo == null)
                    throw new InvalidOperationException("Exchange did not return mailbox folder metadata.");

                _rootUri = mailboxInfo.RootUri;
                _contactsUri = mailboxInfo.ContactsUri;
                _calendarUri = mailboxInfo.CalendarUri;
                _mailboxInfo = mailboxInfo;

                // The Contacts and Calendar URIs may be empty here. Only the root is required; the
                // Ensure methods check the others when they are used.
                if (String.IsNullOrEmpty(_rootUri))
                    throw new InvalidOperationException("Exchange mailbox root folder URI is empty.");

                return true;
            }
            catch (Exception ex)
            {
                LastSignInError = DescribeSignInError(ex);
                LogDll.WriteErrorLog(ex + "\n");
                // Throws away the half-built client and restores the global certificate and TLS
                // settings, leaving IsSignedIn false.
                Reset(true);
                return false;
            }
        }

        /// <summary>
        /// OAuth2 mode sends the stored token as the credential. Every other mode falls back to a
        /// user name and password credential.
        /// </summary>
        private static IEWSClient CreateClient(string serviceUrl)
        {
            if (ExchangeSettings.AuthMode == ExchangeAuthMode.OAuth2)
            {
                if (String.IsNullOrWhiteSpace(ExchangeSettings.OAuthToken))
                    throw new InvalidOperationException("Exchange OAuth token is empty.");

                ICredentials oauthCredentials = new OAuthNetworkCredential(ExchangeSettings.OAuthToken);
                return Aspose.Email.Clients.Exchange.WebService.EWSClient.GetEWSClient(serviceUrl, oauthCredentials);
            }

            NetworkCredential credentials = BuildExchangeNetworkCredential();
            return Aspose.Email.Clients.Exchange.WebService.EWSClient.GetEWSClient(serviceUrl, credentials);
        }

        private static NetworkCredential BuildExchangeNetworkCredential()
        {
            string username = ExchangeSettings.User ?? string.Empty;
            string password = ExchangeSettings.Password ?? string.Empty;
            string domain = (ExchangeSettings.Domain ?? string.Empty).Trim();
            string trimmedUsername = username.Trim();
            int separator = trimmedUsername.IndexOf('\\');

            if (separator > 0 && separator < trimmedUsername.Length - 1 && string.IsNullOrEmpty(domain))
            {
                domain = trimmedUsername.Substring(0, separator).Trim();
                trimmedUsername = trimmedUsername.Substring(separator + 1).Trim();
            }

            // A name@domain login already carries its domain, so any configured or split domain is
            // discarded and the two-argument credential is built.
            if (trimmedUsername.IndexOf('@') >= 0)
                domain = string.Empty;

            return domain.Length > 0 ? new NetworkCredential(trimmedUsername, password, domain) : new NetworkCredential(trimmedUsername, password);
        }

        /// <summary>
        /// Each setting is applied in its own try. A client that rejects one setting still gets the
        /// other, and neither failure aborts sign-in.
        /// </summary>
        private static void ConfigureClient()
        {
            try
            {
                // Uses the same timeout setting as the raw SOAP request in
                // RunGetUserAdminMailboxes.
                _client.Timeout = ExchangeSettings.TimeoutMilliseconds;
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex + "\n");
            }

            try
            {
                // Folder names are stripped of slashes in SanitizeFolderName, so created names
                // never contain this separator.
                _client.UseSlashAsFolderSeparator = true;
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex + "\n");
            }
        }

        /// <summary>
        /// With no target, or a target equal to the sign-in user (compared ignoring case and before
        /// trimming), the caller's own mailbox is read without impersonation. Any other target is
        /// first impersonated by primary SMTP address; an impersonation failure is logged and
        /// rethrown, wrapped with the mailbox name.
        /// </summary>
        private static ExchangeMailboxInfo GetMailboxInfoForRun()
        {
            string targetMailbox = ExchangeSettings.TargetMailbox;
            if (string.IsNullOrWhiteSpace(targetMailbox) ||
                string.Equals(targetMailbox, ExchangeSettings.User, StringComparison.OrdinalIgnoreCase))
            {
                return _client.GetMailboxInfo();
            }

            try
            {
                _client.ImpersonateUser(ItemChoice.PrimarySmtpAddress, targetMailbox.Trim());
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex + "\n");
                throw new InvalidOperationException("Could not impersonate Exchange target mailbox '" + targetMailbox + "'.", ex);
            }

            // After impersonation, the mailbox info is requested for the trimmed target, so its
            // folder URIs belong to that mailbox.
            return _client.GetMailboxInfo(targetMailbox.Trim());
        }

        // Points the signed-in connection at another mailbox (null or blank = the signed-in user's
        // own) and reloads its folder metadata; throws when that mailbox cannot be opened.
        public static void SelectTargetMailbox(string mailbox)
        {
            if (_client == null)
                throw new InvalidOperationException("Exchange is not signed in.");

            // Drops impersonation of a previous target. Errors are ignored because none may be in
            // place.
            try { _client.ResetImpersonation(); } catch { }
            lock (_syncRoot)
            {
                // The cached URIs belong to the old mailbox and must not be reused.
                _folderPathCache.Clear();
            }

            // Stored in ExchangeSettings so that a later re-sign-in after an auth failure opens
            // the same mailbox. If the lookup below throws, the setting already holds the new
            // target while the stored URIs still point at the previous mailbox.
            ExchangeSettings.TargetMailbox = String.IsNullOrWhiteSpace(mailbox) ? null : mailbox.Trim();
            ExchangeMailboxInfo mailboxInfo = GetMailboxInfoForRun();
            // Unlike SignIn, this checks the root URI together with null info before any field is
            // overwritten.
            if (mailboxInfo == null || String.IsNullOrEmpty(mailboxInfo.RootUri))
                throw new InvalidOperationException("Exchange did not return mailbox folder metadata for '" + (ExchangeSettings.TargetMailbox ?? ExchangeSettings.User) + "'.");

            _rootUri = mailboxInfo.RootUri;
            _contactsUri = mailboxInfo.ContactsUri;
            _calendarUri = mailboxInfo.CalendarUri;
            _mailboxInfo = mailboxInfo;
        }

        // Reads the GetUserAdminMailboxes SOAP response directly into a plain DTO list.
        public static bool TryGetAdminMailboxes(out List<ExchangeAdminMailbox> mailboxes)
        {
            // mailboxes is never null on return: it is empty on failure and holds the filtered
            // list on success.
            mailboxes = new List<ExchangeAdminMailbox>();
            LastSignInError = null;

            try
            {
                // The normalized, validated URL is written back to ExchangeSettings.Url, so a
                // later SignIn uses the same form.
                string serviceUrl = ExchangeSettings.NormalizeUrl(ExchangeSettings.Url);
                if (String.IsNullOrWhiteSpace(serviceUrl))
                    throw new InvalidOperationException("Exchange Web Service URL is empty.");

                string urlError = ExchangeSettings.ValidateUrl(serviceUrl);
                if (!String.IsNullOrWhiteSpace(urlError))
                    throw new InvalidOperationException(urlError);

                ExchangeSettings.Url = serviceUrl;
                // These are the same global certificate and TLS changes that SignIn makes. The
                // finally block undoes them unless a session is active.
                HookCertificateCallback();
                EnableModernTlsProtocols();

                // The fetched entries are filtered by IsSupportedMailbox and grouped by trimmed
                // SMTP address ignoring case, keeping the first occurrence in response order. They
                // are then ordered by display name (or by address when the name is blank), and
                // then by address.
                mailboxes = RunGetUserAdminMailboxes(serviceUrl);

                // De-duplicate by primary SMTP address.
                mailboxes = mailboxes
                    .Where(m => IsSupportedMailbox(m))
                    .GroupBy(m => m.PrimarySmtpAddress.Trim(), StringComparer.OrdinalIgnoreCase)
                    .Select(g => g.First())
                    .OrderBy(m => String.IsNullOrWhiteSpace(m.DisplayName) ? m.PrimarySmtpAddress : m.DisplayName, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(m => m.PrimarySmtpAddress, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                // An empty list after filtering counts as failure, so the caller gets false and a
                // message rather than an empty picker.
                if (mailboxes.Count == 0)
                    throw new InvalidOperationException("No mailboxes were returned by GetUserAdminMailboxes.");

                return true;
            }
            catch (Exception ex)
            {
                LastSignInError = DescribeSignInError(ex);
                LogDll.WriteErrorLog(ex + "\n");
                mailboxes.Clear();
                return false;
            }
            finally
            {
                // A signed-in connection keeps its certificate callback and TLS policy.
                if (!IsSignedIn)
                {
                    // Skipped while signed in because the live session still runs under the hook
                    // and protocol flags. Both calls do nothing when nothing was changed.
                    ReleaseCertificateCallback();
                    RestoreTlsPolicy();
                }
            }
        }

        /// <summary>
        /// Sends the request with HttpWebRequest rather than the Aspose client and returns the
        /// entries unfiltered. Elements are found by local name, so namespace prefixes do not
        /// matter.
        /// </summary>
        private static List<ExchangeAdminMailbox> RunGetUserAdminMailboxes(string serviceUrl)
        {
            string requestXml =
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" " +
                    "xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\">\r\n" +
                    "<soap:Body>\r\n" +
                        "<m:GetUserAdminMailboxes xmlns:m=\"http://schemas.microsoft.com/exchange/services/2006/messages\"/>\r\n" +
                    "</soap:Body>\r\n" +
                "</soap:Envelope>";
            // The UTF-8 bytes serve both ContentLength and the body write below.
            byte[] bytes = Encoding.UTF8.GetBytes(requestXml);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(serviceUrl);
            request.Method = "POST";
            request.ContentType = "text/xml";
            request.Accept = "text/xml";
            request.UserAgent = "MailboxExport-GetUserAdminMailboxes";
            request.Timeout = ExchangeSettings.TimeoutMilliseconds;
            request.ReadWriteTimeout = ExchangeSettings.TimeoutMilliseconds;
            // The connection is closed after this one request instead of being kept for reuse.
            request.KeepAlive = false;
            request.ContentLength = bytes.Length;

            if (ExchangeSettings.AuthMode == ExchangeAuthMode.OAuth2)
            {
                if (String.IsNullOrWhiteSpace(ExchangeSettings.OAuthToken))
                    throw new InvalidOperationException("Exchange OAuth token is empty.");
                // OAuth2 sends the trimmed token as a Bearer header; there are no other
                // credentials to fall back to.
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + ExchangeSettings.OAuthToken.Trim();
            }
            else
            {
                NetworkCredential networkCredential = BuildExchangeNetworkCredential();
                // The same credential is registered for Basic, Negotiate and NTLM on the service
                // URI, so whichever of these schemes the server challenges with can be answered.
                CredentialCache cache = new CredentialCache();
                Uri targetUri = new Uri(serviceUrl);
                cache.Add(targetUri, "Basic", networkCredential);
                cache.Add(targetUri, "Negotiate", networkCredential);
                cache.Add(targetUri, "NTLM", networkCredential);
                request.Credentials = cache;
                // PreAuthenticate sends credentials on later requests without waiting for a
                // challenge. UnsafeAuthenticatedConnectionSharing lets an authenticated connection
                // be shared.
                request.PreAuthenticate = true;
                request.UnsafeAuthenticatedConnectionSharing = true;
            }

            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(bytes, 0, bytes.Length);
            }

            string responseXml;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(responseStream ?? Stream.Null, Encoding.UTF8))
                {
                    responseXml = reader.ReadToEnd();
                }
            }
            catch (WebException webEx)
            {
                // A SOAP fault in the error body becomes a message naming faultstring and
                // faultcode. When the body is empty, not XML or lacks both elements, the original
                // WebException is rethrown unchanged.
                string body = ReadWebExceptionBody(webEx);
                if (!String.IsNullOrWhiteSpace(body))
                {
                    string faultCode = ReadFirstXmlElementValue(body, "faultcode");
                    string faultString = ReadFirstXmlElementValue(body, "faultstring");
                    if (!String.IsNullOrWhiteSpace(faultCode) || !String.IsNullOrWhiteSpace(faultString))
                        throw new InvalidOperationException(
                            "GetUserAdminMailboxes failed: " +
                            (String.IsNullOrWhiteSpace(faultString) ? String.Empty : "fault=" + faultString) +
                            (String.IsNullOrWhiteSpace(faultCode) ? String.Empty : " code=" + faultCode),
                            webEx);
                }
                throw;
            }

            if (String.IsNullOrWhiteSpace(responseXml))
                throw new InvalidOperationException("GetUserAdminMailboxes returned an empty response.");

            // Throws on a body that is not XML, such as an HTML page; TryGetAdminMailboxes turns
            // that into a false result with a message.
            XDocument doc = XDocument.Parse(responseXml);

            // Only the first ResponseMessage is checked. A non-Success class carrying neither text
            // nor code does not throw, and parsing continues.
            XElement responseNode = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "ResponseMessage");
            if (responseNode != null)
            {
                string responseClass = (string)responseNode.Attribute("ResponseClass") ?? string.Empty;
                string messageText = responseNode.Descendants().FirstOrDefault(e => e.Name.LocalName == "MessageText")?.Value ?? string.Empty;
                string responseCode = responseNode.Descendants().FirstOrDefault(e => e.Name.LocalName == "ResponseCode")?.Value ?? string.Empty;

                if (!string.Equals(responseClass, "Success", StringComparison.OrdinalIgnoreCase) &&
                    (!String.IsNullOrWhiteSpace(messageText) || !String.IsNullOrWhiteSpace(responseCode)))
                {
                    throw new InvalidOperationException(
                        "GetUserAdminMailboxes failed: " +
                        (String.IsNullOrWhiteSpace(messageText) ? String.Empty : "message=" + messageText) +
                        (String.IsNullOrWhiteSpace(responseCode) ? String.Empty : " code=" + responseCode));
                }
            }

            List<ExchangeAdminMailbox> mailboxes = new List<ExchangeAdminMailbox>();

            // Every element named "mailbox" anywhere in the document counts. Child names are
            // compared case-sensitively as written, including the capitalised IsMembershipGroup.
            foreach (XElement mailboxNode in doc.Descendants().Where(e => e.Name.LocalName == "mailbox"))
            {
                string smtpAddress = mailboxNode.Elements().FirstOrDefault(e => e.Name.LocalName == "smtpAddress")?.Value;
                string displayName = mailboxNode.Elements().FirstOrDefault(e => e.Name.LocalName == "displayName")?.Value;
                string guid = mailboxNode.Elements().FirstOrDefault(e => e.Name.LocalName == "guid")?.Value;
                string referenceId = mailboxNode.Elements().FirstOrDefault(e => e.Name.LocalName == "referenceId")?.Value;
                string isExternal = mailboxNode.Elements().FirstOrDefault(e => e.Name.LocalName == "isExternalMailbox")?.Value;
                string isMembership = mailboxNode.Elements().FirstOrDefault(e => e.Name.LocalName == "IsMembershipGroup")?.Value;

                // An entry without an address cannot be impersonated, so it is dropped.
                if (String.IsNullOrWhiteSpace(smtpAddress))
                    continue;

                bool isExternal_b;
                // A missing or unparsable flag stays false, so such a mailbox counts as neither
                // external nor a group. bool.TryParse accepts "true" in any letter case.
                bool.TryParse(isExternal, out isExternal_b);
                bool isMembership_b;
                bool.TryParse(isMembership, out isMembership_b);

                // Text fields are trimmed, and null ones become empty strings.
                mailboxes.Add(new ExchangeAdminMailbox
                {
                    DisplayName = (displayName ?? string.Empty).Trim(),
                    PrimarySmtpAddress = smtpAddress.Trim(),
                    Guid = (guid ?? string.Empty).Trim(),
                    ReferenceId = (referenceId ?? string.Empty).Trim(),
                    IsExternalMailbox = isExternal_b,
                    IsMembershipGroup = isMembership_b
                });
            }

            return mailboxes;
        }

        // Export targets regular user mailboxes. Membership groups, external mailboxes and
        // system mailboxes stay hidden from the impersonation picker.
        private static bool IsSupportedMailbox(ExchangeAdminMailbox mailbox)
        {
            if (mailbox == null || String.IsNullOrWhiteSpace(mailbox.PrimarySmtpAddress))
                return false;

            if (mailbox.IsMembershipGroup)
                return false;

            if (mailbox.IsExternalMailbox)
                return false;

            // Display name, address and reference id are joined and lowercased so that one
            // substring search covers all three. For instance, a display name "Discovery Search
            // Mailbox" contains "discovery" and is hidden.
            string identity = ((mailbox.DisplayName ?? string.Empty).Trim() + " " +
                (mailbox.PrimarySmtpAddress ?? string.Empty).Trim() + " " +
                (mailbox.ReferenceId ?? string.Empty).Trim()).ToLowerInvariant();

            string[] hiddenMarkers = new string[] {
                "announcement",
                "calendar sharing",
                "discovery",
                "federatedemail",
                "inboxrule",
                "journal",
                "migration",
                "monitoring discovery",
                "systemmailbox",
                "test mailbox",
                "uservoice",
                "x-store"
            };

            // A single marker match hides the mailbox, including a user mailbox whose name happens
            // to contain a marker such as "journal".
            foreach (string marker in hiddenMarkers)
            {
                if (identity.IndexOf(marker, StringComparison.OrdinalIgnoreCase) >= 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Disposes ex.Response while reading it, so the body can be read only once. Any read error
        /// gives an empty string rather than replacing the original exception.
        /// </summary>
        private static string ReadWebExceptionBody(WebException ex)
        {
            try
            {
                if (ex == null || ex.Response == null)
                    return string.Empty;

                using (WebResponse response = ex.Response)
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream ?? Stream.Null, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Parses the whole string as XML and returns the first element with that local name in
        /// document order. Invalid XML or no match gives an empty string.
        /// </summary>
        private static string ReadFirstXmlElementValue(string xml, string localName)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(xml))
                    return string.Empty;

                XElement node = XDocument.Parse(xml).Descendants().FirstOrDefault(e => e.Name.LocalName == localName);
                return node == null ? string.Empty : node.Value;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The checks run from most to least specific, and the first match wins: parser failures
        /// inside Aspose, then the custom-endpoint rejection, then the status mapping in
        /// DescribeTransient.
        /// </summary>
        private static string DescribeSignInError(Exception ex)
        {
            string text = ex == null ? string.Empty : ex.ToString();

            if (Contains(text, "XmlDocument.Load") || Contains(text, "XmlReaderSettings.get_ProhibitDtd") || Contains(text, "ProhibitDtd"))
                return "EWS metadata response failed: Aspose could not parse the Exchange response. This usually means the EWS URL returned HTML, an HTTP error page, or an authentication response instead of SOAP XML.";

            if (Contains(text, "InvalidAccessModeForOperation") && Contains(text, "customEndPoint"))
                return "EWS metadata request failed: Exchange rejected the connection URL as a custom endpoint. This usually means the connection URL points at a service alias or virtual directory instead of the mailbox root EWS URL/mailbox endpoint.";

            // DescribeTransient falls back to ex.Message, so the generic text below is reached
            // only when that message is blank.
            string described = DescribeTransient(ex);
            if (!String.IsNullOrWhiteSpace(described))
                return described;

            return "Sign-in failed: no Exchange connection was created. Review the Exchange log for details. " + text;
        }

        /// <summary>
        /// With keepSettings false it also clears ExchangeSettings. SignIn and its failure path
        /// pass true so that the same settings can be retried.
        /// </summary>
        public static void Reset(bool keepSettings = false)
        {
            lock (_syncRoot)
            {
                _folderPathCache.Clear();
            }

            try
            {
                if (_client != null)
                {
                    // Impersonation is dropped before disposal; a failure there is ignored so that
                    // Dispose still runs.
                    try { _client.ResetImpersonation(); } catch { }
                    _client.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex + "\n");
            }

            // The fields are nulled even if disposal threw, so IsSignedIn reports false
            // afterwards.
            _client = null;
            _rootUri = null;
            _contactsUri = null;
            _calendarUri = null;
            _mailboxInfo = null;
            ReleaseCertificateCallback();
            RestoreTlsPolicy();

            if (!keepSettings)
                ExchangeSettings.Clear();
        }

        /// <summary>
        /// Builds the path below the mailbox root. The folder class, when given, applies only to
        /// the last folder.
        /// </summary>
        public static string EnsureFolderPath(string path, string leafFolderClass = null)
        {
            if (_client == null)
                throw new InvalidOperationException("Exchange is not signed in.");

            return EnsureFolderPath(_rootUri, "mailbox root", path, leafFolderClass);
        }

        public static string EnsureContactsFolder(string runRootFolder, bool useDefaultFolder)
        {
            if (_client == null)
                throw new InvalidOperationException("Exchange is not signed in.");

            if (String.IsNullOrWhiteSpace(_contactsUri))
                throw new InvalidOperationException("Exchange mailbox Contacts folder URI is empty.");

            // A default-folder request or a blank run folder returns the Contacts folder itself
            // and creates nothing.
            if (useDefaultFolder || String.IsNullOrWhiteSpace(runRootFolder))
                return _contactsUri;

            // The cache label "Contacts" keeps these paths apart from a root path with the same
            // folder names.
            return EnsureFolderPath(_contactsUri, "Contacts", runRootFolder, "IPF.Contact");
        }

        /// <summary>
        /// Returns null rather than throwing for an unknown name, missing mailbox info or an empty
        /// base URI, so callers must check the result. Names are compared ignoring case.
        /// </summary>
        public static string EnsureWellKnownFolderPath(string wellKnownName, string relativePath)
        {
            if (_client == null)
                throw new InvalidOperationException("Exchange is not signed in.");

            ExchangeMailboxInfo info = _mailboxInfo;
            if (info == null)
                return null;

            string baseUri;
            switch ((wellKnownName ?? string.Empty).ToLowerInvariant())
            {
                case "inbox": baseUri = info.InboxUri; break;
                case "sentitems": baseUri = info.SentItemsUri; break;
                case "drafts": baseUri = info.DraftsUri; break;
                case "deleteditems": baseUri = info.DeletedItemsUri; break;
                case "outbox": baseUri = info.OutboxUri; break;
                default: return null;
            }

            if (String.IsNullOrWhiteSpace(baseUri))
                return null;

            // The cache label includes wellKnownName as passed; because the cache ignores case,
            // "Inbox" and "inbox" share entries.
            return EnsureFolderPath(baseUri, "well-known folder " + wellKnownName, relativePath, null);
        }

        /// <summary>
        /// Follows the same rules as EnsureContactsFolder, but under Calendar and with
        /// IPF.Appointment on the leaf.
        /// </summary>
        public static string EnsureCalendarFolder(string runRootFolder, bool useDefaultFolder)
        {
            if (_client == null)
                throw new InvalidOperationException("Exchange is not signed in.");

            if (String.IsNullOrWhiteSpace(_calendarUri))
                throw new InvalidOperationException("Exchange mailbox Calendar folder URI is empty.");

            if (useDefaultFolder || String.IsNullOrWhiteSpace(runRootFolder))
                return _calendarUri;

            return EnsureFolderPath(_calendarUri, "Calendar", runRootFolder, "IPF.Appointment");
        }

        /// <summary>
        /// Walks the path one segment at a time from baseUri, checking the cache for each prefix
        /// first. On a miss it finds or creates the folder under the current URI and caches the
        /// result. Example: base label "Contacts" with path "Export/Batch" checks "Contacts/Export"
        /// and then "Contacts/Export/Batch".
        /// </summary>
        private static string EnsureFolderPath(string baseUri, string baseLabel, string path, string leafFolderClass)
        {
            if (String.IsNullOrWhiteSpace(baseUri))
                throw new InvalidOperationException("Exchange " + (baseLabel ?? "mailbox root") + " folder URI is empty.");

            List<string> parts = SplitPath(path);
            // An empty or separator-only path means the base folder itself.
            if (parts.Count == 0)
                return baseUri;

            string currentUri = baseUri;
            string cachePath = baseLabel ?? string.Empty;
            for (int i = 0; i < parts.Count; i++)
            {
                bool isLeaf = (i == parts.Count - 1);
                cachePath = cachePath + "/" + parts[i];

                string cachedUri;
                // The lock covers only the dictionary, not the server calls, so two threads may
                // resolve the same missing folder at once. FindOrCreateSubFolder looks again for
                // an existing folder when its create fails.
                lock (_syncRoot)
                {
                    _folderPathCache.TryGetValue(cachePath, out cachedUri);
                }

                if (cachedUri != null)
                {
                    currentUri = cachedUri;
                    continue;
                }

                // Only the last segment gets the folder class; intermediate folders are created
                // with no class.
                string folderUri = FindOrCreateSubFolder(currentUri, parts[i], isLeaf ? leafFolderClass : null);

                lock (_syncRoot)
                {
                    _folderPathCache[cachePath] = folderUri;
                }

                currentUri = folderUri;
            }

            return currentUri;
        }

        /// <summary>
        /// Both slash kinds separate segments, empty segments are dropped, and each segment is
        /// sanitized. For example, "Export\ /Batch" gives "Export", then FallbackFolderName for the
        /// blank segment (kept if non-empty), then "Batch".
        /// </summary>
        public static List<string> SplitPath(string path)
        {
            if (String.IsNullOrWhiteSpace(path))
                return new List<string>();

            return path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(SanitizeFolderName)
                .Where(part => part.Length > 0)
                .ToList();
        }

        /// <summary>
        /// Looks for an existing subfolder by display name before creating one, so repeated runs
        /// reuse folders. If the create throws or returns an empty URI, the folder is searched for
        /// again; that search finds it if it was created anyway or by another caller, and otherwise
        /// the error propagates.
        /// </summary>
        private static string FindOrCreateSubFolder(string parentUri, string folderName, string folderClass)
        {
            string existing = FindSubFolderUri(parentUri, folderName);
            if (existing != null)
                return existing;

            try
            {
                // With a class, the four-argument CreateFolder is used with no permissions;
                // without one, the plain overload is used.
                string folderUri = FolderUri(String.IsNullOrEmpty(folderClass)
                    ? _client.CreateFolder(parentUri, folderName)
                    : _client.CreateFolder(parentUri, folderName, (ExchangeFolderPermissionCollection)null, folderClass));

                if (!String.IsNullOrEmpty(folderUri))
                    return folderUri;

                throw new InvalidOperationException("Exchange folder create call returned an empty URI for " + folderName + ".");
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex + "\n");

                existing = FindSubFolderUri(parentUri, folderName);
                if (existing != null)
                    return existing;

                throw;
            }
        }

        /// <summary>
        /// Backslashes, slashes and control characters become spaces. Surrounding spaces and
        /// trailing dots are then trimmed, and the result is capped at 255 characters. For example,
        /// "Q1/Q2..." becomes "Q1 Q2", while " . " ends up empty and so gives FallbackFolderName.
        /// </summary>
        public static string SanitizeFolderName(string value)
        {
            if (String.IsNullOrWhiteSpace(value))
                return ExchangeSettings.FallbackFolderName;

            char[] chars = value.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                char ch = chars[i];
                if (ch == '\\' || ch == '/' || char.IsControl(ch))
                    chars[i] = ' ';
            }

            string cleaned = new string(chars).Trim().TrimEnd('.').Trim();
            if (cleaned.Length > 255)
                cleaned = cleaned.Substring(0, 255).Trim();

            return cleaned.Length == 0 ? ExchangeSettings.FallbackFolderName : cleaned;
        }

        /// <summary>
        /// Matches display names ignoring case and returns the first hit. A listing failure is
        /// logged and treated as not found, so the caller then tries to create the folder.
        /// </summary>
        private static string FindSubFolderUri(string parentUri, string displayName)
        {
            try
            {
                ExchangeFolderInfoCollection folders = _client.ListSubFolders(parentUri);
                if (folders == null)
                    return null;

                foreach (ExchangeFolderInfo folder in folders)
                {
                    if (folder == null)
                        continue;

                    if (String.Equals(folder.DisplayName, displayName, StringComparison.OrdinalIgnoreCase))
                        return FolderUri(folder);
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex + "\n");
            }

            return null;
        }

        /// <summary>
        /// Uri is read as an object and converted to text, with null passed through.
        /// </summary>
        private static string FolderUri(ExchangeFolderInfo folder)
        {
            if (folder == null)
                return null;

            object raw = folder.Uri;
            return raw == null ? null : raw.ToString();
        }

        /// <summary>
        /// Passes through only the four listed container classes, compared case-sensitively after
        /// trimming. Anything else gives null, which makes folder creation use no explicit class.
        /// </summary>
        public static string FolderClassFor(string pstContainerClass)
        {
            if (String.IsNullOrWhiteSpace(pstContainerClass))
                return null;

            switch (pstContainerClass.Trim())
            {
                case "IPF.Contact": return "IPF.Contact";
                case "IPF.Appointment": return "IPF.Appointment";
                case "IPF.Task": return "IPF.Task";
                case "IPF.Note": return "IPF.Note";
                default: return null;
            }
        }

        /// <summary>
        /// Runs substring tests on the full exception text, including inner exceptions and stack,
        /// ignoring case. It uses the same token list as IsSizeFailure.
        /// </summary>
        private static bool IsSubmissionRejected(Exception ex)
        {
            string text = ex == null ? string.Empty : ex.ToString();
            return Contains(text, "MessageSubmission") ||
                Contains(text, "MessageSizeExceeded") ||
                Contains(text, "ErrorMessageSizeExceeded") ||
                Contains(text, "ERROR_OUTBOUND_MESSAGE_SIZE") ||
                Contains(text, "dwResult = 0x1E") ||
                Contains(text, "dwResult=0x1E");
        }

        /// <summary>
        /// Keeps CR, LF and tab and drops every other control character, then trims. It cuts to
        /// maxLength only when that is positive, so 0 means no limit; null or empty input gives an
        /// empty string.
        /// </summary>
        private static string SanitizeForMapi(string value, int maxLength = 0)
        {
            if (String.IsNullOrEmpty(value))
                return String.Empty;

            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                if (ch == '\r' || ch == '\n' || ch == '\t' || !char.IsControl(ch))
                    sb.Append(ch);
            }

            string result = sb.ToString().Trim();
            if (maxLength > 0 && result.Length > maxLength)
                result = result.Substring(0, maxLength);

            return result;
        }

        private static bool LooksLikeMailAddress(string value)
        {
            if (String.IsNullOrWhiteSpace(value))
                return false;

            string trimmed = value.Trim();
            try
            {
                if (!String.Equals(new System.Net.Mail.MailAddress(trimmed).Address, trimmed, StringComparison.OrdinalIgnoreCase))
                    return false;

                return trimmed.IndexOf('@') > 0 && trimmed.LastIndexOf('.') > trimmed.IndexOf('@') + 1;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the address as plain SMTP, using the address itself as the original display
        /// name. An address that fails LooksLikeMailAddress after cleaning becomes null.
        /// </summary>
        private static MapiContactElectronicAddress SanitizeSingleContactAddress(MapiContactElectronicAddress source)
        {
            if (source == null)
                return null;

            string email = SanitizeForMapi(source.EmailAddress, 254);
            if (!LooksLikeMailAddress(email))
                return null;

            return new MapiContactElectronicAddress
            {
                AddressType = "SMTP",
                EmailAddress = email,
                OriginalDisplayName = email,
                DisplayName = SanitizeForMapi(source.DisplayName, 256)
            };
        }

        /// <summary>
        /// Builds a new contact holding only the subject, the name parts, up to three e-mail
        /// addresses, phones, company details and body, each cleaned and length-capped. Physical
        /// addresses are left empty, and nothing else is copied.
        /// </summary>
        private static MapiContact SanitizeContactForMapi(MapiContact source)
        {
            if (source == null)
                return null;

            // MessageClass is forced to IPM.Contact, whatever the source held.
            MapiContact sanitized = new MapiContact();
            sanitized.MessageClass = "IPM.Contact";
            string normalizedSubject = SanitizeForMapi(source.Subject, 255);
            sanitized.Subject = normalizedSubject;

            if (source.NameInfo != null)
            {
                sanitized.NameInfo = new MapiContactNamePropertySet
                {
                    DisplayName = SanitizeForMapi(source.NameInfo.DisplayName, 256),
                    GivenName = SanitizeForMapi(source.NameInfo.GivenName, 128),
                    MiddleName = SanitizeForMapi(source.NameInfo.MiddleName, 128),
                    Surname = SanitizeForMapi(source.NameInfo.Surname, 128),
                    Nickname = SanitizeForMapi(source.NameInfo.Nickname, 128),
                    Initials = SanitizeForMapi(source.NameInfo.Initials, 40),
                    DisplayNamePrefix = SanitizeForMapi(source.NameInfo.DisplayNamePrefix, 40),
                    Generation = SanitizeForMapi(source.NameInfo.Generation, 40)
                };

                // An empty display name falls back to the cleaned subject.
                if (String.IsNullOrWhiteSpace(sanitized.NameInfo.DisplayName))
                    sanitized.NameInfo.DisplayName = normalizedSubject;
            }

            // An address set is assigned even when the source had none, leaving it empty.
            MapiContactElectronicAddressPropertySet electronicAddresses = new MapiContactElectronicAddressPropertySet();
            if (source.ElectronicAddresses != null)
            {
                electronicAddresses.Email1 = SanitizeSingleContactAddress(source.ElectronicAddresses.Email1);
                electronicAddresses.Email2 = SanitizeSingleContactAddress(source.ElectronicAddresses.Email2);
                electronicAddresses.Email3 = SanitizeSingleContactAddress(source.ElectronicAddresses.Email3);

                // The default address is the first of Email1 to Email3 that survived cleaning.
                MapiContactElectronicAddress defaultAddress = electronicAddresses.Email1 ?? electronicAddresses.Email2 ?? electronicAddresses.Email3;
                if (defaultAddress != null)
                    electronicAddresses.DefaultEmailAddress = defaultAddress.EmailAddress;
            }
            sanitized.ElectronicAddresses = electronicAddresses;

            if (source.Telephones != null)
            {
                sanitized.Telephones = new MapiContactTelephonePropertySet
                {
                    BusinessTelephoneNumber = SanitizeForMapi(source.Telephones.BusinessTelephoneNumber, 64),
                    Business2TelephoneNumber = SanitizeForMapi(source.Telephones.Business2TelephoneNumber, 64),
                    HomeTelephoneNumber = SanitizeForMapi(source.Telephones.HomeTelephoneNumber, 64),
                    Home2TelephoneNumber = SanitizeForMapi(source.Telephones.Home2TelephoneNumber, 64),
                    MobileTelephoneNumber = SanitizeForMapi(source.Telephones.MobileTelephoneNumber, 64),
                    PrimaryTelephoneNumber = SanitizeForMapi(source.Telephones.PrimaryTelephoneNumber, 64)
                };
            }

            if (source.ProfessionalInfo != null)
            {
                sanitized.ProfessionalInfo = new MapiContactProfessionalPropertySet
                {
                    CompanyName = SanitizeForMapi(source.ProfessionalInfo.CompanyName, 128),
                    DepartmentName = SanitizeForMapi(source.ProfessionalInfo.DepartmentName, 128),
                    Title = SanitizeForMapi(source.ProfessionalInfo.Title, 128),
                    Profession = SanitizeForMapi(source.ProfessionalInfo.Profession, 128)
                };
            }

            sanitized.PhysicalAddresses = new MapiContactPhysicalAddressPropertySet();
            string sanitizedBody = SanitizeForMapi(source.Body);
            // The body is set only when it is non-blank after cleaning.
            if (!String.IsNullOrWhiteSpace(sanitizedBody))
                sanitized.Body = sanitizedBody;

            return sanitized;
        }

        /// <summary>
        /// Converts a parsed message, such as one loaded from a VCF, into a MapiContact and hands
        /// it to the other overload. The converted contact is disposed afterwards; the caller keeps
        /// ownership of message.
        /// </summary>
        public static string CreateContactItem(string folderUri, MapiMessage message, out Exception error)
        {
            error = null;
            if (message == null)
            {
                error = new ArgumentNullException("message");
                return null;
            }

            MapiContact mapiContact = null;
            try
            {
                // Anything other than a contact comes back as null from the cast and is reported
                // below.
                mapiContact = message.ToMapiMessageItem() as MapiContact;
            }
            catch (Exception ex)
            {
                error = new InvalidOperationException("Exchange could not interpret the VCF as contact metadata.", ex);
                return null;
            }

            if (mapiContact == null)
            {
                error = new InvalidOperationException("Exchange did not interpret the VCF as MAPI contact metadata.");
                return null;
            }

            try
            {
                return CreateContactItem(folderUri, mapiContact, out error);
            }
            finally
            {
                try { mapiContact.Dispose(); } catch { }
            }
        }

        /// <summary>
        /// Calls CreateItem up to MaxAttemptsPerItem times (at least once) and returns the new URI,
        /// or null with error set. An auth failure re-runs SignIn and retries at once. A submission
        /// or size rejection is retried once with a sanitized copy. Transient failures back off,
        /// and anything else stops the loop.
        /// </summary>
        public static string CreateContactItem(string folderUri, MapiContact contact, out Exception error)
        {
            error = null;

            if (_client == null)
            {
                error = new InvalidOperationException("Exchange is not signed in.");
                return null;
            }

            if (contact == null)
            {
                error = new ArgumentNullException("contact");
                return null;
            }

            MapiContact sanitized = null;
            // itemToCreate starts as the caller's contact and is swapped for the sanitized copy at
            // most once. The caller's object is not disposed here.
            MapiContact itemToCreate = contact;
            bool sanitizedAfterRejection = false;
            int attemptsAllowed = Math.Max(1, ExchangeSettings.MaxAttemptsPerItem);
            try
            {
                for (int attempt = 1; ; attempt++)
                {
                    try
                    {
                        string contactUri = _client.CreateItem(folderUri, itemToCreate);
                        if (!String.IsNullOrEmpty(contactUri))
                        {
                            return contactUri;
                        }

                        // An empty URI counts as a failed attempt; if attempts remain, control
                        // falls through to the back-off below.
                        error = new InvalidOperationException("Exchange CreateItem returned an empty contact URI.");
                        if (attempt >= attemptsAllowed)
                            return null;
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                        if (IsAuthFailure(ex))
                        {
                            LogDll.WriteErrorLog("Exchange contact create hit an auth failure; attempting re-sign-in (" + ex + ").\n");
                            if (attempt >= attemptsAllowed)
                                return null;
                            // SignIn replaces _client with a new one. The loop then continues
                            // without sleeping, and the re-sign-in uses up an attempt.
                            if (!SignIn())
                            {
                                error = new InvalidOperationException("Exchange re-sign-in after auth failure did not succeed. " + LastSignInError, ex);
                                return null;
                            }
                            continue;
                        }

                        // The sanitized retry happens even on the last allowed attempt, because it
                        // continues before the attempt limit is checked; it still advances the
                        // counter.
                        if (!sanitizedAfterRejection && IsSubmissionRejected(ex))
                        {
                            try
                            {
                                sanitized = SanitizeContactForMapi(contact);
                                if (sanitized != null)
                                {
                                    sanitizedAfterRejection = true;
                                    itemToCreate = sanitized;
                                    LogDll.WriteErrorLog("Exchange rejected contact create with MessageSubmission size/rejection; retrying once with sanitized MAPI properties.\n");
                                    continue;
                                }
                            }
                            catch (Exception sanitizeEx)
                            {
                                LogDll.WriteErrorLog("Could not sanitize Exchange contact after submission rejection: " + sanitizeEx + "\n");
                            }
                        }

                        // Network failures set ConstantsDll.NetNotAvl. The item may still be
                        // retried when the failure is also transient, as with
                        // SecureChannelFailure.
                        if (IsNetworkFailure(ex))
                            ConstantsDll.NetNotAvl = true;

                        // A non-transient error, or any error on the final attempt, ends the loop
                        // and is logged.
                        if (!IsTransient(ex) || attempt >= attemptsAllowed)
                        {
                            LogDll.WriteErrorLog(ex + "\n");
                            return null;
                        }
                    }

                    // Transient failure: honour the server's retry hint or back off exponentially, then retry.
                    int? retryAfter = TryParseRetryAfterMilliseconds(error);
                    // Example, assuming a base of 500 ms and a cap of 30000 ms with no server
                    // hint: attempt 1 waits 1000 ms and attempt 3 waits 4000 ms. From attempt 6
                    // on, 500 times 64 exceeds the cap, so each wait is 30000 ms.
                    int delayMilliseconds = retryAfter.HasValue
                        ? retryAfter.Value
                        : (int)Math.Min(ExchangeSettings.MaxBackOffMilliseconds,
                            ExchangeSettings.BackOffBaseMilliseconds * Math.Pow(2.0, attempt));
                    LogDll.WriteErrorLog(
                        "Exchange contact create transient failure, attempt " + attempt +
                        ", backing off " + delayMilliseconds + " ms: " +
                        (error == null ? string.Empty : error.Message) + "\n");
                    // Blocks the calling thread for the whole delay.
                    System.Threading.Thread.Sleep(delayMilliseconds);
                }
            }
            finally
            {
                try
                {
                    // Only the copy made here is disposed.
                    if (sanitized != null)
                        sanitized.Dispose();
                }
                catch { }
            }
        }

        /// <summary>
        /// Follows the same retry rules as CreateContactItem, except that there is no sanitized
        /// retry: the same message goes to AppendMessage on every attempt.
        /// </summary>
        public static string AppendItem(string folderUri, MapiMessage message, out Exception error)
        {
            error = null;

            if (_client == null)
            {
                error = new InvalidOperationException("Exchange is not signed in.");
                return null;
            }

            if (message == null)
            {
                error = new ArgumentNullException("message");
                return null;
            }

            int attemptsAllowed = Math.Max(1, ExchangeSettings.MaxAttemptsPerItem);
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    // The returned URI identifies the appended message. An empty one is retried
                    // like a transient failure while attempts remain.
                    string messageUri = _client.AppendMessage(folderUri, message, true);
                    if (!String.IsNullOrEmpty(messageUri))
                    {
                        return messageUri;
                    }

                    error = new InvalidOperationException("Exchange CreateItem returned an empty message URI.");
                    if (attempt >= attemptsAllowed)
                        return null;
                }
                catch (Exception ex)
                {
                    error = ex;
                    if (IsAuthFailure(ex))
                    {
                        LogDll.WriteErrorLog("Exchange append hit an auth failure; attempting re-sign-in (" + ex + ").\n");
                        if (attempt >= attemptsAllowed)
                            return null;
                        if (!SignIn())
                        {
                            error = new InvalidOperationException("Exchange re-sign-in after auth failure did not succeed. " + LastSignInError, ex);
                            return null;
                        }
                        continue;
                    }

                    if (IsNetworkFailure(ex))
                        ConstantsDll.NetNotAvl = true;

                    // Same stop rule as the contact loop: a non-transient error ends the loop at
                    // once, and a transient one ends it on the final attempt.
                    if (!IsTransient(ex) || attempt >= attemptsAllowed)
                    {
                        LogDll.WriteErrorLog(ex + "\n");
                        return null;
                    }
                }

                // Transient failure: honour the server's retry hint or back off exponentially, then retry.
                int? retryAfter = TryParseRetryAfterMilliseconds(error);
                int delayMilliseconds = retryAfter.HasValue
                    ? retryAfter.Value
                    : (int)Math.Min(ExchangeSettings.MaxBackOffMilliseconds,
                        ExchangeSettings.BackOffBaseMilliseconds * Math.Pow(2.0, attempt));
                LogDll.WriteErrorLog(
                    "Exchange CreateItem transient failure, attempt " + attempt +
                    ", backing off " + delayMilliseconds + " ms: " +
                    (error == null ? string.Empty : error.Message) + "\n");
                System.Threading.Thread.Sleep(delayMilliseconds);
            }
        }

        /// <summary>
        /// Plain substring matches on the full exception text, ignoring case, so the words may come
        /// from any inner exception, message or stack line.
        /// </summary>
        public static bool IsAuthFailure(Exception ex)
        {
            string text = ex == null ? string.Empty : ex.ToString();
            return Contains(text, "Unauthorized") ||
                Contains(text, "Forbidden") ||
                Contains(text, "Unrecognized bearer") ||
                Contains(text, "AccessDenied") ||
                Contains(text, "ErrorInvalidOAuthToken") ||
                Contains(text, "InvalidOAuthToken");
        }

        /// <summary>
        /// Auth failures also count as transient here, but both write loops handle them first
        /// through re-sign-in. Status numbers such as 503 and 429 are matched as plain text.
        /// </summary>
        public static bool IsTransient(Exception ex)
        {
            string text = ex == null ? string.Empty : ex.ToString();
            return IsAuthFailure(ex) ||
                Contains(text, "ErrorServerBusy") ||
                Contains(text, "ErrorTimeoutExpired") ||
                Contains(text, "ErrorServerUnavailable") ||
                Contains(text, "ServiceUnavailable") ||
                Contains(text, "503") ||
                Contains(text, "429") ||
                Contains(text, "TooManyRequests") ||
                Contains(text, "ErrorMoveBulkRequestExceedsRecipientLimit") ||
                Contains(text, "An existing connection was forcibly closed") ||
                Contains(text, "Unable to read data from the transport connection") ||
                Contains(text, "The operation has timed out") ||
                Contains(text, "The underlying connection was closed") ||
                Contains(text, "SecureChannelFailure");
        }

        // Network/connectivity failure: the request never reached EWS or the response was cut off.
        public static bool IsNetworkFailure(Exception ex)
        {
            // Overlaps with IsTransient only in SecureChannelFailure.
            string text = ex == null ? string.Empty : ex.ToString();
            return Contains(text, "UnknownHostException") ||
                Contains(text, "ConnectException") ||
                Contains(text, "SecureChannelFailure") ||
                Contains(text, "remote name could not be resolved") ||
                Contains(text, "No route to host");
        }

        /// <summary>
        /// A public classifier for callers. Neither the quota nor the size helper is called by the
        /// write loops in this class.
        /// </summary>
        public static bool IsQuotaFailure(Exception ex)
        {
            string text = ex == null ? string.Empty : ex.ToString();
            return Contains(text, "ErrorQuotaExceeded") ||
                Contains(text, "ErrorMailboxStoreQuotaExceeded") ||
                Contains(text, "RecipientQuotaExceeded");
        }

        public static bool IsSizeFailure(Exception ex)
        {
            string text = ex == null ? string.Empty : ex.ToString();
            return Contains(text, "MessageSubmission") ||
                Contains(text, "MessageSizeExceeded") ||
                Contains(text, "ErrorMessageSizeExceeded") ||
                Contains(text, "ERROR_OUTBOUND_MESSAGE_SIZE") ||
                Contains(text, "dwResult = 0x1E") ||
                Contains(text, "dwResult=0x1E");
        }

        // Reads the server's RetryAfterMilliseconds hint from the exception text and clamps it
        // to the configured ceiling.
        private static int? TryParseRetryAfterMilliseconds(Exception ex)
        {
            string text = ex == null ? string.Empty : ex.ToString();
            // Example: text containing "RetryAfterMilliseconds: 2500" gives 2500, and a configured
            // cap of 1000 would lower it to 1000. The number taken is the first run of digits
            // after the marker, wherever it starts.
            int markerPos = text.IndexOf("RetryAfterMilliseconds", StringComparison.OrdinalIgnoreCase);
            if (markerPos < 0)
                return null;

            int value;
            // A zero value, no digits, or a number too large for int gives null, so the caller
            // falls back to exponential back-off.
            if (!int.TryParse(new string(text.Skip(markerPos).SkipWhile(c => !char.IsDigit(c)).TakeWhile(char.IsDigit).ToArray()), out value) || value <= 0)
                return null;

            return Math.Min(value, ExchangeSettings.MaxBackOffMilliseconds);
        }

        // Pull a human-readable status out of the serialized exception.
        private static string DescribeTransient(Exception ex)
        {
            // The first match wins, so text holding both "401" and "503" reports the credential
            // message. When nothing matches, ex.Message is returned.
            string text = ex == null ? string.Empty : ex.ToString();
            if (Contains(text, "401") || Contains(text, "403"))
                return "Sign-in failed: Exchange rejected the Active Directory credentials.";
            if (Contains(text, "503") || Contains(text, "Service Unavailable"))
                return "503 Service Unavailable";
            if (Contains(text, "429") || Contains(text, "TooManyRequests"))
                return "429 Too Many Requests";
            if (Contains(text, "ErrorServerBusy"))
                return "ErrorServerBusy";
            if (Contains(text, "ErrorTimeoutExpired") || Contains(text, "TimeoutExpired") || Contains(text, "TimeoutException") || Contains(text, "timed out"))
                return "ErrorTimeoutExpired";
            if (Contains(text, "SocketException") || Contains(text, "HostNot") || Contains(text, "resolve"))
                return "Sign-in failed: the Exchange URL host could not be reached.";
            if (Contains(text, "Broken pipe") || Contains(text, "Connection reset"))
                return "Connection reset / broken pipe";
            if (Contains(text, "ErrorSecureConnectionRequired"))
                return "ErrorSecureConnectionRequired";
            if (ex != null)
                return ex.Message;

            return "transient (no detail)";
        }

        private static bool Contains(string value, string token)
        {
            // Ordinal, case-insensitive search. value must not be null; every caller here passes
            // ex.ToString() or an empty string.
            return value.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Does nothing unless IgnoreCertificateErrors is on and a host is configured, and never
        /// wraps itself twice.
        /// </summary>
        private static void HookCertificateCallback()
        {
            if (_certificateCallbackHooked || !ExchangeSettings.IgnoreCertificateErrors)
                return;

            string expectedHost = ExchangeSettings.Host;
            if (String.IsNullOrEmpty(expectedHost))
                return;

            _savedCertificateCallback = ServicePointManager.ServerCertificateValidationCallback;
            RemoteCertificateValidationCallback previousCallback = _savedCertificateCallback;
            // The new callback accepts any error-free certificate, accepts any certificate for
            // requests to the configured host, and passes other requests to the previous callback.
            // It applies process-wide until ReleaseCertificateCallback runs.
            ServicePointManager.ServerCertificateValidationCallback =
                (sender, cert, chain, errors) =>
                {
                    if (errors == SslPolicyErrors.None)
                        return true;

                    // A sender that is not an HttpWebRequest skips the host check and goes
                    // straight to the previous callback.
                    HttpWebRequest request = sender as HttpWebRequest;
                    if (request != null)
                    {
                        if (String.Equals(request.RequestUri.Host, expectedHost, StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
                    if (previousCallback != null)
                        return previousCallback(sender, cert, chain, errors);
                    return false;
                };
            _certificateCallbackHooked = true;
        }

        /// <summary>
        /// Puts back the callback saved by HookCertificateCallback, even if other code replaced the
        /// global callback in the meantime.
        /// </summary>
        private static void ReleaseCertificateCallback()
        {
            if (!_certificateCallbackHooked)
                return;

            ServicePointManager.ServerCertificateValidationCallback = _savedCertificateCallback;
            _savedCertificateCallback = null;
            _certificateCallbackHooked = false;
        }

        /// <summary>
        /// Adds TLS 1.1 and 1.2 to whatever protocols are already enabled rather than replacing
        /// them, saving the old value first. It runs once until RestoreTlsPolicy clears the flag.
        /// </summary>
        private static void EnableModernTlsProtocols()
        {
            if (_tlsPolicyTouched)
                return;

            try
            {
                _savedSecurityProtocol = ServicePointManager.SecurityProtocol;
                ServicePointManager.SecurityProtocol =
                    _savedSecurityProtocol | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                _tlsPolicyTouched = true;
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex + "\n");
            }
        }

        private static void RestoreTlsPolicy()
        {
            if (!_tlsPolicyTouched)
                return;

            try
            {
                ServicePointManager.SecurityProtocol = _savedSecurityProtocol;
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex + "\n");
            }
            finally
            {
                // The flag is cleared even when the restore fails, so the next sign-in saves a
                // fresh value.
                _tlsPolicyTouched = false;
            }
        }
    }
}
