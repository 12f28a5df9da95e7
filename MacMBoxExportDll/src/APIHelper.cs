using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace MacMBoxExport
{
    public static class APIHelper
    {
        // Signs in to Exchange Online through the browser (the app's Azure registration,
        // ConstantsDll.DC in tenant DT) and returns the access token for EWS.
        public static async Task<string> GetExchangeOnlineAccessToken()
        {
            IPublicClientApplication app = PublicClientApplicationBuilder.Create(ConstantsDll.DC)
                .WithAuthority(AzureCloudInstance.AzurePublic, ConstantsDll.DT)
                .WithRedirectUri("http://localhost")
                .Build();
            AuthenticationResult result = await app.AcquireTokenInteractive(new[] { "https://outlook.office365.com/EWS.AccessAsUser.All" }).ExecuteAsync();
            return result.AccessToken;
        }
    }
}
