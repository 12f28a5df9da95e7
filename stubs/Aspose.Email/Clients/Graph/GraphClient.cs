// Stand-in for Aspose.Email.Clients.Graph (GraphClient, IGraphClient): surface only; the
// Microsoft Graph client comes with the Graph issue.
using System;

namespace Aspose.Email.Clients.Graph
{
	public interface IGraphClient
	{
	}

	public static class GraphClient
	{
		public static IGraphClient GetClient(ITokenProvider tokenProvider, string tenantId) => throw new NotImplementedException("Graph issue");
	}
}
