// Stands in for Google's sign-in service (OAuth 2.0 for installed applications) as the program's
// Google.Apis.Auth sign-in uses it: the authorization address (no pages: it sends the browser back to
// the app's loopback address with a code, or with the error for an application it does not know),
// the token address (the code, or a refresh token, for the application's id and secret) and the
// revocation address. It signs in one account, GOOGLE_SIGNIN_ACCOUNT, for the one application
// registered with it, GOOGLE_SIGNIN_CLIENT_ID with GOOGLE_SIGNIN_CLIENT_SECRET. Gmail.cs asks
// AccountOf who a bearer token was issued to.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;

static class GoogleSignIn
{
	const int TokenSeconds = 3599;
	static readonly ConcurrentDictionary<string, (string Account, string RedirectUri, string Scope)> Codes = new();
	static readonly ConcurrentDictionary<string, (string Account, string Scope)> RefreshTokens = new();
	static readonly ConcurrentDictionary<string, (string Account, string Refresh, DateTimeOffset Expires)> AccessTokens = new();

	// The account a valid access token in the request's Authorization header was issued to, or null.
	public static string AccountOf(HttpRequest request)
	{
		string header = request.Headers.Authorization.ToString();
		return header.StartsWith("Bearer ") && AccessTokens.TryGetValue(header.Substring(7), out var token) && token.Expires > DateTimeOffset.UtcNow
			? token.Account : null;
	}

	public static void Map(WebApplication app)
	{
		string account = app.Configuration["GOOGLE_SIGNIN_ACCOUNT"] ?? "user@example.com";
		string clientId = app.Configuration["GOOGLE_SIGNIN_CLIENT_ID"] ?? "stand-in.apps.googleusercontent.com";
		string clientSecret = app.Configuration["GOOGLE_SIGNIN_CLIENT_SECRET"] ?? "stand-in-secret";

		app.MapGet("/o/oauth2/v2/auth", (HttpRequest r) => {
			var q = r.Query;
			var answer = new Dictionary<string, string>();
			if (q["client_id"] != clientId) {
				answer["error"] = "unauthorized_client";
				answer["error_description"] = "The OAuth client was not found.";
			} else if (q["response_type"] != "code") {
				answer["error"] = "unsupported_response_type";
			} else {
				answer["code"] = NewSecret();
				answer["scope"] = q["scope"];
				Codes[answer["code"]] = (account, q["redirect_uri"], q["scope"]);
			}
			if (!string.IsNullOrEmpty(q["state"]))
				answer["state"] = q["state"];
			return Results.Redirect(QueryHelpers.AddQueryString(q["redirect_uri"].ToString(), answer));
		});

		app.MapPost("/token", async (HttpRequest r) => {
			var form = await r.ReadFormAsync();
			if (form["client_id"] != clientId || form["client_secret"] != clientSecret)
				return Results.Json(new JsonObject { ["error"] = "invalid_client", ["error_description"] = "The OAuth client was not found." }, statusCode: 401);
			(string Account, string Scope) grant = default;
			bool granted = form["grant_type"] == "refresh_token" ? RefreshTokens.TryGetValue(form["refresh_token"].ToString(), out grant)
				: form["grant_type"] == "authorization_code" && Codes.TryRemove(form["code"].ToString(), out var code) && code.RedirectUri == form["redirect_uri"]
					&& (grant = (code.Account, code.Scope)).Account != null;
			if (!granted)
				return Results.Json(new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "Bad Request" }, statusCode: 400);
			string access = NewSecret(), refresh = form["grant_type"] == "refresh_token" ? form["refresh_token"].ToString() : NewSecret();
			RefreshTokens[refresh] = grant;
			AccessTokens[access] = (grant.Account, refresh, DateTimeOffset.UtcNow.AddSeconds(TokenSeconds));
			var token = new JsonObject { ["access_token"] = access, ["expires_in"] = TokenSeconds, ["scope"] = grant.Scope, ["token_type"] = "Bearer" };
			if (form["grant_type"] != "refresh_token")
				token["refresh_token"] = refresh;
			return Results.Json(token);
		});

		// Revoking a token ends its grant: the refresh token and every access token issued with it.
		app.MapMethods("/revoke", new[] { "GET", "POST" }, async (HttpRequest r) => {
			string token = r.HasFormContentType ? (await r.ReadFormAsync())["token"] : r.Query["token"];
			string refresh = token != null && AccessTokens.TryGetValue(token, out var access) ? access.Refresh : token;
			if (refresh == null || !RefreshTokens.TryRemove(refresh, out _))
				return Results.Json(new JsonObject { ["error"] = "invalid_token", ["error_description"] = "Token expired or revoked" }, statusCode: 400);
			foreach (var issued in AccessTokens.Where(a => a.Value.Refresh == refresh))
				AccessTokens.TryRemove(issued.Key, out _);
			return Results.Ok();
		});
	}

	static string NewSecret() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
