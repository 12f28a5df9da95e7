// Stands in for the cloud services the program uploads to, as one small web server on 127.0.0.1:
// Microsoft's sign-in (MicrosoftSignIn.cs) and Microsoft Graph's mail part (Graph.cs), Google's
// sign-in (GoogleSignIn.cs) and the Gmail API (Gmail.cs). Each part is one file with a static Map
// that adds its addresses; its data goes under CLOUD_SERVICES_DIR/store.
// Exchange.cs stands in for an Exchange server's web services (EWS).
// The script "start" beside this file makes the certificate and starts the server.
var app = WebApplication.CreateBuilder(args).Build();
string store = Path.Combine(app.Configuration["CLOUD_SERVICES_DIR"] ?? Path.GetTempPath(), "store");
MicrosoftSignIn.Map(app);
Graph.Map(app, Path.Combine(store, "graph"));
GoogleSignIn.Map(app);
Gmail.Map(app, Path.Combine(store, "gmail"));
Exchange.Map(app, Path.Combine(store, "exchange"));
app.Run();
