// Stand-in for Aspose.Email.Clients: the token provider contract, OAuth token and credential,
// the connection marker and the security modes of the mail clients.
using System;
using System.Net;

namespace Aspose.Email.Clients
{
	public interface ITokenProvider : IDisposable
	{
		OAuthToken GetAccessToken();
		OAuthToken GetAccessToken(bool ignoreExistingToken);
	}

	public class OAuthToken
	{
		internal readonly string Token;

		public OAuthToken(string token) { Token = token; }
	}

	/// <summary>A bearer token given as credentials; the token is kept as the password.</summary>
	public class OAuthNetworkCredential : NetworkCredential
	{
		public OAuthNetworkCredential(string accessToken) : base(string.Empty, accessToken) { }
	}

	/// <summary>An open connection of a client.</summary>
	public interface IConnection
	{
	}

	public enum SecurityOptions { Auto, SSLExplicit, SSLImplicit }
}
