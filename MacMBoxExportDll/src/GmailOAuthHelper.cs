using Aspose.Email;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Google.Apis.Upload;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MacMBoxExport
{
    /// <summary>
    /// Provides helper methods for handling Gmail OAuth authentication and message uploading.
    /// </summary>
    public static class GmailOAuthHelper
    {
        /// <summary>
        /// User identifier used for Gmail API calls and token storage.
        /// </summary>
        private const string GmailUser = "me";

        /// <summary>
        /// Key used to store and retrieve user credentials from the token data store.
        /// </summary>
        private const string TokenUserKey = "gmail-user";

        /// <summary>
        /// The Gmail service client used to interact with the Gmail API.
        /// </summary>
        private static GmailService? gmailService;

        /// <summary>
        /// The user credential obtained through OAuth authentication.
        /// </summary>
        private static UserCredential? userCredential;

        /// <summary>
        /// Data store that holds OAuth authentication tokens and credentials.
        /// </summary>
        private static FileDataStore? dataStore;

        /// <summary>
        /// File system path where OAuth tokens are stored for persistence.
        /// </summary>
        private static string? tokenStoragePath;

        /// <summary>
        /// Current storage key used for the active OAuth credential.
        /// </summary>
        private static string? activeTokenUserKey;

        /// <summary>
        /// Synchronization semaphore to ensure thread-safe OAuth operations.
        /// </summary>
        private static readonly SemaphoreSlim authSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Dictionary caching Gmail labels/folders, allowing case-insensitive access.
        /// </summary>
        private static readonly Dictionary<string, Label> labelCache =
            new Dictionary<string, Label>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The email address of the currently authenticated Gmail account.
        /// </summary>
        private static string? loggedInEmailAddress;

        /// <summary>
        /// Default system folder prefix used in Gmail for system-level folders (e.g., [Gmail]/Sent Mail).
        /// </summary>
        private const string GmailSystemPrefix = "[Gmail]";

        /// <summary>
        /// Built-in Gmail system label names.
        /// </summary>
        private static readonly HashSet<string> gmailSystemFolderNames =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "INBOX", "SENT", "DRAFT", "TRASH", "SPAM", "STARRED", "IMPORTANT",
                "UNREAD", "CATEGORY_PERSONAL", "CATEGORY_SOCIAL", "CATEGORY_PROMOTIONS",
                "CATEGORY_UPDATES", "CATEGORY_FORUMS", "CHAT"
            };

        /// <summary>
        /// The flow's initializer with Google's authorization, token and revocation addresses, unless
        /// the settings MBX_GOOGLE_AUTH_URL, MBX_GOOGLE_TOKEN_URL and MBX_GOOGLE_REVOKE_URL give others.
        /// </summary>
        private class SettingsFlowInitializer : GoogleAuthorizationCodeFlow.Initializer
        {
            public SettingsFlowInitializer() : base(
                Environment.GetEnvironmentVariable("MBX_GOOGLE_AUTH_URL") ?? GoogleAuthConsts.OidcAuthorizationUrl,
                Environment.GetEnvironmentVariable("MBX_GOOGLE_TOKEN_URL") ?? GoogleAuthConsts.OidcTokenUrl,
                Environment.GetEnvironmentVariable("MBX_GOOGLE_REVOKE_URL") ?? GoogleAuthConsts.RevokeTokenUrl)
            {
            }
        }

        /// <summary>
        /// Gets the GmailService instance used to interact with the Gmail API.
        /// </summary>
        public static GmailService GmailService
        {
            get
            {
                // Throws when no one is signed in, so the value returned here is never null.
                EnsureLoggedInForServiceUsage();
                return gmailService;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a user is currently logged in to Gmail.
        /// </summary>
        public static bool IsLoggedIn => gmailService != null;

        /// <summary>
        /// Gets the email address associated with the currently logged-in user.
        /// </summary>
        public static string? LoggedInEmailAddress
        {
            get => loggedInEmailAddress;
            private set => loggedInEmailAddress = value;
        }

        /// <summary>
        /// Performs the OAuth login flow.
        /// Starts a local server to handle the OAuth redirect, then exchanges authorization code for tokens.
        /// </summary>
        /// <param name="clientId">Google OAuth Client ID from Google Cloud Console.</param>
        /// <param name="clientSecret">Google OAuth Client Secret from Google Cloud Console.</param>
        /// <param name="tokenStoragePath">Directory path where OAuth tokens will be stored for subsequent sessions.</param>
        /// <param name="tokenUserKey">Unique identifier key for token storage. Default is "gmail-user".</param>
        /// <param name="cancellationToken">Token to cancel the asynchronous login operation.</param>
        /// <param name="forceInteractiveLogin">If true, clears stored tokens and forces the account chooser; if false, a stored token may be reused.</param>
        /// <returns>The email address of the logged-in user.</returns>
        /// <exception cref="ArgumentException">Thrown when required parameters are null or empty.</exception>
        public static async Task<string> LoginAsync(
            string clientId,
            string clientSecret,
            string tokenStoragePath,
            string tokenUserKey = TokenUserKey,
            CancellationToken cancellationToken = default,
            bool forceInteractiveLogin = true)
        {
            if (string.IsNullOrWhiteSpace(clientId))
                throw new ArgumentException("Client ID cannot be null or empty.", nameof(clientId));
            if (string.IsNullOrWhiteSpace(clientSecret))
                throw new ArgumentException("Client Secret cannot be null or empty.", nameof(clientSecret));
            if (string.IsNullOrWhiteSpace(tokenStoragePath))
                throw new ArgumentException(SpearConstants.ErrorGmailTokenStorageEmpty
                                            , nameof(tokenStoragePath));

            clientId = clientId.Trim();
            clientSecret = clientSecret.Trim();
            tokenStoragePath = tokenStoragePath.Trim();

            // The client ID is checked before the semaphore is taken, so a malformed ID fails at
            // once and never waits behind a login already in progress.
            if (!clientId.EndsWith(SpearConstants.GoogleClientDomain, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException(SpearConstants.ErrorInvalidGmailClientId
                                            , nameof(clientId));

            // Only one login runs at a time. If cancellation fires while waiting, WaitAsync throws
            // before the try block, so the finally never releases a semaphore that was never
            // acquired.
            await authSemaphore.WaitAsync(cancellationToken);

            try
            {
                // Any earlier session is torn down first. If this login fails, the helper is then
                // left signed out rather than still holding the previous account.
                DisposeCore();
                Directory.CreateDirectory(tokenStoragePath);

                string[] scopes =
                {
                    GmailService.Scope.GmailReadonly,
                    GmailService.Scope.GmailLabels,
                    GmailService.Scope.GmailInsert
                };

                var clientSecrets = new ClientSecrets
                {
                    ClientId = clientId,
                    ClientSecret = clientSecret
                };

                // The path and key are stored before authorization. If authorization fails,
                // LogoutAsync still knows which token folder to delete.
                GmailOAuthHelper.tokenStoragePath = tokenStoragePath;
                GmailOAuthHelper.activeTokenUserKey = string.IsNullOrWhiteSpace(tokenUserKey)
                    ? TokenUserKey : tokenUserKey.Trim();

                // With the second argument true, the path is used exactly as given rather than
                // placed under the application data folder.
                dataStore = new FileDataStore(tokenStoragePath, true);

                // This must come after the data store is created, because clearGmailTokenCache
                // returns early while dataStore is null. It wipes every token in the store, not
                // only the one for this key.
                if (forceInteractiveLogin)
                {
                    // Force account chooser and consent flow for Gmail account switching.
                    await clearGmailTokenCache(activeTokenUserKey);
                }

                var flowInitializer = new SettingsFlowInitializer
                {
                    ClientSecrets = clientSecrets,
                    Scopes = scopes,
                    DataStore = dataStore
                };

                if (forceInteractiveLogin)
                {
                    // With this prompt Google shows the account chooser, even when the browser is
                    // already signed in to an account.
                    flowInitializer.Prompt = SpearConstants.GoogleOAuthPromptSelectAccount;
                }

                // If a token is stored under this key, it is reused with no browser step.
                // Otherwise the consent page opens in the browser and a local loopback listener
                // receives the redirect carrying the authorization code.
                userCredential = await new AuthorizationCodeInstalledApp(
                    new GoogleAuthorizationCodeFlow(flowInitializer),
                    new LocalServerCodeReceiver()
                ).AuthorizeAsync(activeTokenUserKey, cancellationToken);

                gmailService = new GmailService(new BaseClientService.Initializer()
                {
                    HttpClientInitializer = userCredential,
                    ApplicationName = ConstantsDll.PRODUCTNAMEFORIMAGE1,
                    // The Gmail API's address: the setting's, else the service's own.
                    BaseUri = Environment.GetEnvironmentVariable("MBX_GMAIL_URL")
                });

                // "me" is the Gmail API alias for the account behind the credential, so the
                // address comes from Google rather than from the caller.
                var profile = await gmailService.Users.GetProfile(GmailUser)
                    .ExecuteAsync(cancellationToken);

                LoggedInEmailAddress = profile.EmailAddress;

                // A failure while loading labels also lands in the catch below. Login then counts
                // as failed even though authorization succeeded.
                await RefreshLabelsAsync(cancellationToken);

                return LoggedInEmailAddress;
            }
            catch
            {
                // Whatever step failed, no half-built service or credential is left behind; the
                // original exception is rethrown unchanged.
                DisposeCore();
                throw;
            }
            finally
            {
                authSemaphore.Release();
            }
        }

        /// <summary>
        /// Creates a new Gmail label (folder) with the specified name.
        /// </summary>
        /// <param name="folderName">The name of the folder to create.</param>
        /// <param name="cancellationToken">Token to cancel the asynchronous operation.</param>
        /// <returns>The created Label object.</returns>
        public static async Task<Label> CreateFolderAsync(string folderName, CancellationToken cancellationToken = default)
        {
            EnsureLoggedInForServiceUsage();

            // A label the cache already holds is returned as it is: Gmail refuses a second label of
            // the same name.
            lock (labelCache)
                if (labelCache.TryGetValue(folderName, out Label known))
                    return known;

            Label newLabel = await gmailService.Users.Labels.Create(
                new Label
                {
                    Name = folderName,
                    LabelListVisibility = "labelShow",
                    MessageListVisibility = "show"
                },
                GmailUser
            ).ExecuteAsync(cancellationToken);

            // The cache is rebuilt so that it includes the new label.
            await RefreshLabelsAsync(cancellationToken);
            return newLabel;
        }

        /// <summary>
        /// Uploads a mail message to a specified Gmail folder by name.
        /// </summary>
        /// <param name="mailMessage">The email message to upload.</param>
        /// <param name="folderName">The name of the destination folder. Can include parent folder with separator (e.g., "Inbox/Subfolder").</param>
        /// <param name="addToInbox">Whether to also add the message to Inbox. Default is false.</param>
        /// <param name="markAsRead">Whether to mark the message as read. Default is true.</param>
        /// <param name="cancellationToken">Token to cancel the asynchronous operation.</param>
        /// <returns>The uploaded Message object with ID and metadata.</returns>
        public static async Task<Message> UploadMessageAsync(
            MailMessage mailMessage,
            string folderName,
            bool addToInbox = false,
            bool markAsRead = true,
            CancellationToken cancellationToken = default)
        {
            EnsureLoggedInForServiceUsage();

            if (mailMessage == null)
                throw new ArgumentNullException(nameof(mailMessage));

            string? destinationLabelId = null;

            if (!string.IsNullOrWhiteSpace(folderName))
            {
                // A non-blank folder name always goes through CreateFolderAsync on every upload. A
                // blank or null name uploads the message with no label from this argument.
                destinationLabelId = (await CreateFolderAsync(folderName, cancellationToken)).Id;
            }

            return await UploadMessageByLabelIdAsync(
                mailMessage,
                destinationLabelId,
                addToInbox,
                markAsRead,
                cancellationToken
            );
        }

        /// <summary>
        /// Uploads a mail message to a specified Gmail folder using a pre-resolved Label object.
        /// </summary>
        /// <param name="mailMessage">The email message to upload.</param>
        /// <param name="destinationLabel">The Label/folder object to upload the message to.</param>
        /// <param name="addToInbox">Whether to also add the message to Inbox. Default is false.</param>
        /// <param name="markAsRead">Whether to mark the message as read. Default is true.</param>
        /// <param name="cancellationToken">Token to cancel the asynchronous operation.</param>
        /// <returns>The uploaded Message object with ID and metadata.</returns>
        public static async Task<Message> UploadMessageAsync(
            MailMessage mailMessage,
            Label destinationLabel,
            bool addToInbox = false,
            bool markAsRead = true,
            CancellationToken cancellationToken = default)
        {
            EnsureLoggedInForServiceUsage();

            if (mailMessage == null)
                throw new ArgumentNullException(nameof(mailMessage));

            // A null label, or one with no ID, uploads the message without a destination label,
            // and only the Inbox or Unread flags are applied.
            string? labelId = destinationLabel?.Id;

            return await UploadMessageByLabelIdAsync(
                mailMessage,
                labelId,
                addToInbox,
                markAsRead,
                cancellationToken
            );
        }

        /// <summary>
        /// Retrieves the label ID for a folder by name, creating the folder when it is not a system folder.
        /// </summary>
        /// <param name="folderName">The name of the folder to find.</param>
        /// <param name="systemPrefix">Optional prefix (e.g., "[Gmail]/" for system folders); the remainder of the name is returned as the ID.</param>
        /// <param name="cancellationToken">Token to cancel the asynchronous operation.</param>
        /// <returns>The label ID of the folder, or null if not found.</returns>
        public static async Task<string?> GetLabelIdAsync(string folderName, string systemPrefix, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(folderName))
                return null;

            // The prefix match ignores case. For example, with prefix "[Gmail]/" the name
            // "[gmail]/SENT" returns "SENT" directly as the ID without any API call. A name equal
            // to the prefix alone returns null.
            if (!string.IsNullOrEmpty(systemPrefix) &&
                folderName.StartsWith(systemPrefix, StringComparison.OrdinalIgnoreCase))
            {
                string stripped = folderName.Substring(systemPrefix.Length);
                return stripped.Length == 0 ? null : stripped;
            }

            // Any name that is not under the prefix is a label, created unless it is known.
            var label = await CreateFolderAsync(folderName, cancellationToken);
            return label?.Id;
        }

        /// <summary>
        /// Adds a Gmail label to a message by message ID.
        /// </summary>
        /// <param name="messageId">The Gmail message ID to add the label to.</param>
        /// <param name="labelId">The label ID to add to the message.</param>
        /// <param name="cancellationToken">Token to cancel the asynchronous operation.</param>
        public static async Task AddLabelAsync(string messageId, string labelId, CancellationToken cancellationToken = default)
        {
            EnsureLoggedInForServiceUsage();

            // If either ID is null or empty, the call does nothing and raises no error.
            if (!string.IsNullOrEmpty(messageId) && !string.IsNullOrEmpty(labelId))
            {
                var modifyRequest = new ModifyMessageRequest
                {
                    AddLabelIds = new List<string> { labelId }
                };

                await gmailService.Users.Messages.Modify(modifyRequest, GmailUser, messageId)
                    .ExecuteAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Uploads a mail message to a specified Gmail folder by label ID.
        /// Serializes the mail message as EML and inserts it into the specified label.
        /// </summary>
        /// <param name="mailMessage">The email message to upload.</param>
        /// <param name="labelId">The ID of the destination label. If null, message goes to no specific label.</param>
        /// <param name="addToInbox">Whether to add the message to Inbox in addition to the specified label.</param>
        /// <param name="markAsRead">Whether to mark the message as read; when false the UNREAD label is added.</param>
        /// <param name="cancellationToken">Token to cancel the asynchronous operation.</param>
        /// <returns>The uploaded Message object with ID and metadata.</returns>
        public static async Task<Message> UploadMessageByLabelIdAsync(
            MailMessage mailMessage,
            string? labelId = null,
            bool addToInbox = false,
            bool markAsRead = true,
            CancellationToken cancellationToken = default)
        {
            EnsureLoggedInForServiceUsage();

            if (mailMessage == null)
                throw new ArgumentNullException(nameof(mailMessage));

            var labelIds = new List<string>();

            if (!string.IsNullOrWhiteSpace(labelId))
            {
                labelIds.Add(labelId);
            }

            if (addToInbox)
            {
                labelIds.Add(SpearConstants.GoogleLabelIdInbox);
            }

            if (!markAsRead)
            {
                labelIds.Add(SpearConstants.GoogleLabelIdUnread);
            }

            var message = new Message
            {
                LabelIds = labelIds.Count > 0
                    ? labelIds.Distinct().ToList()
                    : null
            };

            using var stream = new MemoryStream();
            // The message is serialized as EML into memory. The position must be reset to zero, or
            // the upload would read from the end of the stream and send nothing.
            mailMessage.Save(stream, SaveOptions.DefaultEml);
            stream.Position = 0;

            var insertRequest = gmailService.Users.Messages.Insert(
                message,
                GmailUser,
                stream,
                SpearConstants.GoogleMimeTypeEmail
            );

            // Gmail takes the message's internal date from its Date header, so imported mail sorts
            // by its original date rather than by the time of import.
            insertRequest.InternalDateSource =
                UsersResource.MessagesResource.InsertMediaUpload.InternalDateSourceEnum.DateHeader;

            var uploadProgress = await insertRequest.UploadAsync(cancellationToken);

            // Failed carries the underlying exception, which is kept as the inner exception here.
            if (uploadProgress.Status == UploadStatus.Failed)
            {
                throw new InvalidOperationException(SpearConstants.ErrorGmailUploadFailed, uploadProgress.Exception);
            }

            // Any other status that is not Completed is also treated as an error, and that status
            // is appended to the message.
            if (uploadProgress.Status != UploadStatus.Completed)
            {
                throw new InvalidOperationException(SpearConstants.ErrorGmailUploadFailedStatus + uploadProgress.Status.ToString());
            }

            var responseBody = insertRequest.ResponseBody;
            // A completed upload with no parsed response is still treated as a failure, so callers
            // always receive a message with its ID.
            if (responseBody == null)
            {
                throw new InvalidOperationException(SpearConstants.ErrorGmailUploadNoResponseBody);
            }

            return responseBody;
        }

        /// <summary>
        /// Retrieves all labels (folders) from the authenticated Gmail account.
        /// </summary>
        /// <param name="cancellationToken">Token to cancel the asynchronous operation.</param>
        /// <returns>A read-only list of all available Gmail labels.</returns>
        public static async Task<IReadOnlyList<Label>> GetAllLabelsAsync(CancellationToken cancellationToken = default)
        {
            EnsureLoggedInForServiceUsage();

            var response = await gmailService.Users.Labels.List(GmailUser).ExecuteAsync(cancellationToken);
            List<Label> labels = response.Labels != null
                ? response.Labels.ToList()
                : new List<Label>();

            // The cache is shared static state, so it is rebuilt under a lock. Names compare
            // without regard to case, so if two labels differ only in case, the one listed later
            // wins.
            lock (labelCache)
            {
                labelCache.Clear();

                foreach (Label label in labels)
                {
                    if (!string.IsNullOrWhiteSpace(label.Name))
                    {
                        labelCache[label.Name] = label;
                    }
                }
            }

            return labels;
        }

        /// <summary>
        /// Deletes the stored token for the given key and then clears the whole token store.
        /// Failures are logged and do not propagate.
        /// </summary>
        /// <param name="tokenUserKey">The token user key to delete.</param>
        private static async Task clearGmailTokenCache(string? tokenUserKey)
        {
            // Before the first login creates the store, there is nothing to clear.
            if (dataStore == null)
                return;

            try
            {
                if (!string.IsNullOrWhiteSpace(tokenUserKey))
                {
                    // The delete has its own try block, so a failure here is logged and the full
                    // clear below still runs.
                    await dataStore.DeleteAsync<TokenResponse>(tokenUserKey);
                }
            }
            catch (Exception ex)
            {
                string message = string.Format(SpearConstants.ErrorExceptionReceived, ex);
                LogDll.WriteErrorLog(SpearConstants.ErrorOccurredInvoking + message + SpearConstants.ErrorInMethodStop);
            }

            try
            {
                // This removes every entry in the store folder, including tokens saved under other
                // keys.
                await dataStore.ClearAsync();
            }
            catch (Exception ex)
            {
                string message = string.Format(SpearConstants.ErrorExceptionReceived, ex);
                LogDll.WriteErrorLog(SpearConstants.ErrorOccurredInvoking + message + SpearConstants.ErrorInMethodStop);
            }
        }

        /// <summary>
        /// Logs out the current user by revoking the token, clearing stored tokens and resetting the service.
        /// Also deletes cached token files from disk.
        /// </summary>
        public static async Task LogoutAsync()
        {
            try
            {
                // Revocation needs a refresh token. Without one, the remote call is skipped and
                // only local cleanup happens.
                if (userCredential != null && userCredential.Token != null && !string.IsNullOrWhiteSpace(userCredential.Token.RefreshToken))
                {
                    try
                    {
                        // Revoke only the current user's refresh token.
                        await userCredential.RevokeTokenAsync(CancellationToken.None);
                    }
                    catch
                    {
                        // Continue with cleanup even if remote revocation fails.
                    }
                }

                if (dataStore != null && !string.IsNullOrWhiteSpace(activeTokenUserKey))
                {
                    // This call is not wrapped in a try block. If it throws, the directory delete
                    // is skipped, but the finally still resets in-memory state, and the exception
                    // reaches the caller.
                    await dataStore.DeleteAsync<TokenResponse>(activeTokenUserKey);
                }

                if (!string.IsNullOrWhiteSpace(tokenStoragePath) && Directory.Exists(tokenStoragePath))
                {
                    try
                    {
                        // This deletes the whole token folder recursively, along with any other
                        // files placed in it.
                        Directory.Delete(tokenStoragePath, true);
                    }
                    catch
                    {
                        // Removing the token folder is best effort.
                    }
                }
            }
            finally
            {
                // The finally ensures that the service, credential, address and cache are always
                // cleared, even when an earlier cleanup step threw.
                DisposeCore();
            }
        }

        /// <summary>
        /// Disposes all Gmail service resources and clears label cache.
        /// </summary>
        public static void Dispose()
        {
            DisposeCore();
        }

        /// <summary>
        /// Refreshes the cached list of Gmail labels/folders by querying the Gmail API.
        /// </summary>
        /// <param name="cancellationToken">Token to cancel the asynchronous operation.</param>
        private static async Task RefreshLabelsAsync(CancellationToken cancellationToken)
        {
            var response = await gmailService.Users.Labels.List(GmailUser).ExecuteAsync(cancellationToken);

            lock (labelCache)
            {
                labelCache.Clear();

                if (response.Labels == null)
                    return;

                foreach (var label in response.Labels)
                {
                    if (!string.IsNullOrWhiteSpace(label.Name))
                    {
                        labelCache[label.Name] = label;
                    }
                }
            }
        }

        /// <summary>
        /// Ensures that a user is logged in before allowing access to Gmail services.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when user is not logged in.</exception>
        private static void EnsureLoggedInForServiceUsage()
        {
            // Both the service and the credential must be present. A partially reset state counts
            // as not logged in.
            if (gmailService == null || userCredential == null)
            {
                throw new InvalidOperationException(
                    SpearConstants.ErrorGmailNotLoggedIn);
            }
        }

        /// <summary>
        /// Releases the Gmail service, forgets the credential and signed-in address, and clears the label cache.
        /// </summary>
        private static void DisposeCore()
        {
            if (gmailService != null)
            {
                gmailService.Dispose();
                // Setting the field to null after disposing makes IsLoggedIn false and keeps a
                // second call from disposing the service twice.
                gmailService = null;
            }

            userCredential = null;
            LoggedInEmailAddress = null;

            lock (labelCache)
            {
                labelCache.Clear();
            }
        }

        /// <summary>
        /// Sanitizes a token key by removing surrounding brackets, a known prefix and excess length.
        /// </summary>
        /// <param name="value">The token key to sanitize.</param>
        /// <param name="preserveEmailTrailingDotForStorage">Not used by the current sanitization.</param>
        /// <returns>A sanitized token key.</returns>
        private static string sanitizeTokenKey(string? value, bool preserveEmailTrailingDotForStorage)
        {
            string sanitized = (value ?? string.Empty).Trim();

            if (sanitized.StartsWith(SpearConstants.StringOpenBracket, StringComparison.Ordinal) &&
                sanitized.EndsWith(SpearConstants.StringCloseBracket, StringComparison.Ordinal))
            {
                // Surrounding brackets are stripped only when the text looks like an address or a
                // domain, meaning it contains "@" or ".". Other bracketed values are kept
                // unchanged.
                if (sanitized.IndexOf('@') >= 0 || sanitized.IndexOf('.') >= 0)
                {
                    // Remove leading/trailing angle brackets (Google OAuth response may include them).
                    sanitized = sanitized.Trim(SpearConstants.StringOpenBracket[0], SpearConstants.StringCloseBracket[0]).Trim();
                }
            }

            if (sanitized.StartsWith(SpearConstants.GooglePeoplePrefix, StringComparison.Ordinal))
            {
                sanitized = sanitized.Substring(SpearConstants.GooglePeoplePrefix.Length);
            }

            // Keys longer than the limit are cut to that length and trimmed again, so the result
            // never exceeds it.
            if (sanitized.Length > SpearConstants.PathLengthHash)
            {
                sanitized = sanitized.Substring(SpearConstants.PathLengthStartIndex, SpearConstants.PathLengthHash).Trim();
            }

            return sanitized;
        }

        /// <summary>
        /// Converts a token key string into an Excel-safe alphanumeric identifier.
        /// Replaces special characters and keeps the allowed token characters.
        /// If result is empty after sanitization, uses a default value.
        /// </summary>
        /// <param name="value">The value to convert to an Excel-safe identifier.</param>
        /// <returns>An Excel-safe string containing only letters, digits and the allowed token characters.</returns>
        private static string toExcelSafeTokenKey(string value)
        {
            var builder = new System.Text.StringBuilder();

            foreach (char ch in value ?? string.Empty)
            {
                // Each character that is neither a letter, a digit nor one of the allowed token
                // characters becomes a dash. The output length therefore always equals the input
                // length.
                builder.Append(char.IsLetterOrDigit(ch) || SpearConstants.GoogleTokenChars.IndexOf(ch) >= SpearConstants.PathLengthStartIndex ? ch : SpearConstants.DashChar);
            }

            string sanitized = builder.ToString().Trim();
            // An empty or blank result falls back to a fixed default key, so callers never receive
            // an empty key.
            return string.IsNullOrWhiteSpace(sanitized) ? SpearConstants.DefaultExcelSafeTokenKey : sanitized;
        }

        /// <summary>
        /// Normalizes a folder name by replacing alternate path separators and collapsing repeated separators.
        /// </summary>
        /// <param name="folderName">The folder name to normalize.</param>
        /// <returns>A normalized folder name.</returns>
        /// <exception cref="ArgumentException">Thrown when folderName is null or becomes invalid after normalization.</exception>
        private static string normalizeFolderName(string folderName)
        {
            if (string.IsNullOrWhiteSpace(folderName))
                throw new ArgumentException(SpearConstants.ErrorFolderNameCannotBeNull, nameof(folderName));

            // Forward slashes become backslashes. For example, "Inbox/Sub" becomes "Inbox\Sub".
            string normalized = folderName.Replace(SpearConstants.SlashChar, SpearConstants.BackslashChar).Trim();

            char[] invalidTrimChars = { SpearConstants.BackslashChar };
            // Leading and trailing separators are dropped, so "\Inbox\" becomes "Inbox".
            string trimmed = normalized.Trim(invalidTrimChars);

            // A single Replace pass does not finish the job. Three backslashes in a row collapse
            // to two, so the loop repeats until only single separators remain.
            while (trimmed.Contains(SpearConstants.DoubleBackslash))
            {
                trimmed = trimmed.Replace(SpearConstants.DoubleBackslash, SpearConstants.SingleBackslash);
            }

            // A name made only of separators, such as "//", is empty by this point and is
            // rejected.
            if (string.IsNullOrWhiteSpace(trimmed))
                throw new ArgumentException(SpearConstants.ErrorFolderNameInvalid, nameof(folderName));

            return trimmed;
        }
    }
}
