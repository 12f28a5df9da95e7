namespace MacMBoxExport
{
    // How ExchangeSrv signs in: user name and password, or an OAuth 2.0 bearer token.
    public enum ExchangeAuthMode
    {
        Basic,
        OAuth2
    }
}
