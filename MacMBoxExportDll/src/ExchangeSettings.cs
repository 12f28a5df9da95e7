using System;
using System.Linq;

namespace MacMBoxExport
{
    // The Exchange (EWS) connection that the Tab3 form sets and ExchangeSrv uses.
    public static class ExchangeSettings
    {
        public static string Url;
        public static string User;
        public static string Password;
        public static string Domain;
        // The mailbox to impersonate; null = the signed-in user's own.
        public static string TargetMailbox;
        public static string OAuthToken;
        public static ExchangeAuthMode AuthMode = ExchangeAuthMode.Basic;
        public static bool IgnoreCertificateErrors;
        public static bool IsAdminMode;

        public static int TimeoutMilliseconds = 100000;
        public static int MaxAttemptsPerItem = 3;
        public static int BackOffBaseMilliseconds = 1000;
        public static int MaxBackOffMilliseconds = 30000;

        // The name given to a folder whose name is empty once cleaned.
        public const string FallbackFolderName = "Untitled";

        // The server's host name, from Url.
        public static string Host
        {
            get
            {
                Uri uri;
                return Uri.TryCreate(Url, UriKind.Absolute, out uri) ? uri.Host : null;
            }
        }

        // "mail.example.com" or "https://mail.example.com/owa" -> "https://mail.example.com/EWS/Exchange.asmx":
        // https is added when no scheme is given; the server's address, or its OWA or ECP address,
        // becomes its EWS address.
        public static string NormalizeUrl(string url)
        {
            string text = (url ?? string.Empty).Trim();
            if (text.Length == 0)
                return text;
            if (text.IndexOf("://", StringComparison.Ordinal) < 0)
                text = "https://" + text;
            Uri uri;
            if (Uri.TryCreate(text, UriKind.Absolute, out uri) && (uri.AbsolutePath == "/" ||
                uri.Segments.Length > 1 && new[] { "owa", "ecp" }.Contains(uri.Segments[1].TrimEnd('/').ToLowerInvariant())))
                text = uri.GetLeftPart(UriPartial.Authority) + "/EWS/Exchange.asmx";
            return text;
        }

        // Null when the address is a usable http(s) URL, otherwise what is wrong with it.
        public static string ValidateUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return "You have not entered the Exchange server address.";
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp) || uri.Host.Length == 0)
                return "The Exchange server address is not a valid http or https URL: " + url;
            return null;
        }

        // Forgets the connection and the sign-in (ExchangeSrv.Reset without keepSettings).
        public static void Clear()
        {
            Url = User = Password = Domain = TargetMailbox = OAuthToken = null;
            AuthMode = ExchangeAuthMode.Basic;
            IgnoreCertificateErrors = false;
            IsAdminMode = false;
        }
    }
}
