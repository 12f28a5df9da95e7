// Stand-in for Aspose.Email.Clients.Graph (GraphClient, IGraphClient): the client over a token
// provider that the Graph sign-in keeps (ConstantsDll.clientTar); the program calls nothing on it,
// its mail goes through Microsoft Graph's own client.
namespace Aspose.Email.Clients.Graph
{
	public interface IGraphClient
	{
	}

	public static class GraphClient
	{
		private sealed class Client : IGraphClient
		{
			internal ITokenProvider TokenProvider;
			internal string TenantId;
		}

		public static IGraphClient GetClient(ITokenProvider tokenProvider, string tenantId) => new Client { TokenProvider = tokenProvider, TenantId = tenantId };
	}
}
