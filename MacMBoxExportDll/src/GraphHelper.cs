using Aspose.Email.Clients;
using Microsoft.Identity.Client;
using System;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;

namespace MacMBoxExport
{
    public partial class GraphTokenProviderTar : Aspose.Email.Clients.ITokenProvider, IDisposable
    {
        private readonly IPublicClientApplication _pca;
        private readonly string[] _scopes;
        private string _accessToken;

        public string[] graphScopes = new string[]
        {
            "Files.Read",
            "Files.ReadWrite",
            "MailboxSettings.Read",
            "Mail.ReadWrite",
            "MailboxSettings.ReadWrite",
            "Mail.Send"
        };

        // Semaphore to control concurrent token requests
        private readonly SemaphoreSlim _tokenSemaphore = new SemaphoreSlim(1, 1);
        public GraphTokenProviderTar(AccessParameters accessParams)
        {
            _pca = PublicClientApplicationBuilder
                .Create(accessParams.ClientId)
                .WithRedirectUri("http://localhost")
                // The authority is the one of the settings (MSAL refuses validation with a discovery
                // address of one's own); its instance discovery is asked at that authority.
                .WithAuthority(accessParams.Authority.ToString(), accessParams.TenantId, false)
                .WithInstanceDiscoveryMetadata(new Uri(accessParams.Authority, "common/discovery/instance"))
                .Build();

            // The Graph base address is stored as the only scope. The silent calls in this class
            // use graphScopes instead.
            _scopes = new[] { accessParams.ApiUrl };
        }

        public void Dispose()
        {
        }

        public OAuthToken GetAccessToken()
        {
            return GetAccessToken(false);
        }

        /// <summary>
        /// Passing true skips the cached string and always fetches a new token through
        /// GetTokenAsync.
        /// </summary>
        public OAuthToken GetAccessToken(bool ignoreExistingToken)
        {
            // Return cached token if available and not ignoring
            if (!ignoreExistingToken && _accessToken != null)
            {
                // Returns the string cached by earlier calls without checking its expiry. Callers
                // who need a fresh token must pass true.
                return new OAuthToken(_accessToken);
            }

            // Get new token
            _accessToken = GetTokenAsync().GetAwaiter().GetResult();
            return new OAuthToken(_accessToken);
        }

        /// <summary>
        /// Returns a valid access token: the shared one or its silent renewal (GetValidTokenAsync),
        /// else a sign-in through the browser for graphScopes (the scopes the silent renewals ask for;
        /// the bare Graph address in _scopes is no valid scope), whose result becomes the shared result.
        /// </summary>
        public async Task<string> GetTokenAsync()
        {
            AuthenticationResult result = await GetValidTokenAsync(CancellationToken.None).ConfigureAwait(false);
            if (result == null || result.ExpiresOn <= DateTimeOffset.UtcNow)
            {
                result = await _pca.AcquireTokenInteractive(graphScopes).ExecuteAsync().ConfigureAwait(false);
                ConstantsDll.resultTar = result;
            }
            _accessToken = result.AccessToken;
            return _accessToken;
        }

        /// <summary>
        /// Gets a valid token, refreshing if necessary
        /// </summary>
        public async Task<AuthenticationResult> GetValidTokenAsync(CancellationToken cancellationToken )
        {
           
                // Check if current token is valid (not expired with 5-minute buffer)
                var localResult = ConstantsDll.resultTar;
                // This check runs without the lock so callers holding a token with more than five
                // minutes left never wait on the semaphore. A token expiring in four minutes is
                // treated as stale and renewed.
                if (localResult != null && localResult.ExpiresOn > DateTimeOffset.UtcNow.AddMinutes(5))
                {
                    return localResult;
                }
            await _tokenSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
                {
                    // Double-check token validity after acquiring semaphore
                    localResult = ConstantsDll.resultTar;

                    // The same five-minute check runs again under the semaphore: a caller that
                    // waited here may find the token already renewed by the caller before it, and
                    // returns that result without a second call to the identity service.
                    if (localResult != null && localResult.ExpiresOn > DateTimeOffset.UtcNow.AddMinutes(5))
                    {
                        return localResult;
                    }

                // Try to acquire token silently first
                if (localResult?.Account != null)
                    {
                        try
                        {
                            // Silent renewal requests graphScopes, not _scopes, so the renewed token
                            // carries the mail and file permissions in that list.
                            localResult = await _pca.AcquireTokenSilent(graphScopes, localResult.Account)
                                .ExecuteAsync(cancellationToken).ConfigureAwait(false);

                            if (localResult != null && !string.IsNullOrEmpty(localResult.AccessToken))
                            {
                                // Update global result after successful silent acquisition
                                ConstantsDll.resultTar = localResult;
                                _accessToken = localResult.AccessToken;
                            }
                        }
                        catch (Exception ex)
                        {
                            
                            string strError = string.Format(ConstantsDll.One, ex);
                            LogDll.WriteErrorLog(ConstantsDll._incoming + strError + "--Access GetValidTokenAsync===>");
                           
                        }
                    }
                    // Returns the shared result whether or not renewal worked, so after a failed
                    // silent call it may be an expired token, or null when there was no account to
                    // renew with.
                    return ConstantsDll.resultTar;
                }
                finally
                {
                    _tokenSemaphore.Release();
                }
        }


        public string GetRefreshAccessTokenAsync()
        {
            try
            {
                // Try to get token silently first
                var account = ConstantsDll.resultTar.Account;
                // Force refresh skips any cached access token and always asks the identity service
                // for a new one. Blocking on Result means a failure arrives wrapped in an
                // AggregateException, which the catch below handles.
                var localResult = _pca.AcquireTokenSilent(graphScopes, account).WithForceRefresh(true).ExecuteAsync().Result;

                if (localResult != null)
                {
                    ConstantsDll.resultTar = localResult;
                }


                Console.WriteLine("Token refresh success-----");
            }
            catch (Exception ex)
            {
                string strError = string.Format(ConstantsDll.One, ex);
                LogDll.WriteErrorLog(ConstantsDll._incoming + strError + "--During GetRefreshAccessTokenAsync---");
                // Only a message containing "validation failed" clears the shared result. Any
                // other failure keeps the old token, and the method still returns it below.
                if (ex.Message.Contains("validation failed") == true)
                {
                    ConstantsDll.resultTar = null;
                }
            }
            if( ConstantsDll.resultTar == null)
            {
                // iAsyncThreadRet is 0 when no token is available and 1 when one was returned.
                ConstantsDll.iAsyncThreadRet = 0;
                return null;
            }
            _accessToken = ConstantsDll.resultTar.AccessToken;
            ConstantsDll.iAsyncThreadRet = 1;
            return ConstantsDll.resultTar.AccessToken;
        }
    }

    /// <summary>
    /// Configuration parameters for Microsoft Graph API and Azure AD application authentication.
    /// </summary>
    public class AccessParameters
    {
        /// <summary>
        /// Gets or sets the Azure AD tenant ID (directory ID) for authentication.
        /// </summary>
        public string TenantId { get; set; }
        /// <summary>
        /// Gets or sets the application (client) ID registered in Azure AD.
        /// </summary>
        public string ClientId { get; set; }
        /// <summary>
        /// Gets or sets the client secret (app secret) for confidential client authentication.
        /// </summary>
        public string ClientSecret { get; set; }
        /// <summary>
        /// Gets or sets the User Principal Name (UPN) of the mailbox to access.
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// Gets the authority URI: MBX_AUTHORITY, the Azure public cloud's by default.
        /// </summary>
        public Uri Authority => new Uri(Environment.GetEnvironmentVariable("MBX_AUTHORITY") ?? "https://login.microsoftonline.com/");
        /// <summary>
        /// Gets the Microsoft Graph API endpoint URL: MBX_GRAPH_URL, the public one by default.
        /// </summary>
        public string ApiUrl => Environment.GetEnvironmentVariable("MBX_GRAPH_URL") ?? "https://graph.microsoft.com";
    }


    public class RefreshingTokenCredentialTar : TokenCredential
    {
      
        public RefreshingTokenCredentialTar()
        {
            
        }

        public override AccessToken GetToken(TokenRequestContext requestContext, CancellationToken cancellationToken)
        {
            // Synchronously get token (not recommended, but required by Azure.Core)
            return GetTokenAsync(requestContext, cancellationToken).AsTask().GetAwaiter().GetResult();
        }

        public override async ValueTask<AccessToken> GetTokenAsync(TokenRequestContext requestContext, CancellationToken cancellationToken)
        {
            // Use the shared token provider to get a valid token when available
            AuthenticationResult result = ConstantsDll.resultTar;

            // Falls back to the shared result as it stands when no provider is registered, so a
            // token may be handed out without being renewed.
            if (ConstantsDll.tokenProviderTar != null)
            {
                result = await ConstantsDll.tokenProviderTar.GetValidTokenAsync(cancellationToken).ConfigureAwait(false);
            }

            if (result == null)
            {
                // With no token available, this returns an empty token already past its expiry
                // instead of throwing, so the failure shows up when the request is sent.
                return new AccessToken(null, DateTimeOffset.MinValue);
            }
            return new AccessToken(result.AccessToken, result.ExpiresOn);
        }
    }

}
