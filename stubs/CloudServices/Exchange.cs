// Stands in for an Exchange server's Exchange Web Services (EWS: SOAP posted to /EWS/Exchange.asmx)
// as the program uses them: GetFolder (the well-known folders of the mailbox, or of another one),
// FindFolder (a folder's sub-folders), CreateFolder, CreateItem (a message from its MIME content,
// dated with its delivery time), the ExchangeImpersonation header, and the program's own
// GetUserAdminMailboxes request. Callers sign in with HTTP Basic (user@domain, user or DOMAIN\user);
// others are refused with 401. Its mailboxes and users come from Exchange.json beside this file: a
// mailbox with a password is a user that can sign in, one with "impersonation" may act for the
// others and list them; "maxMessageBytes" is the largest message taken and "quotaBytes" a mailbox's
// room. A mailbox is a directory of the store (its top folder, holding the well-known folders); a
// folder is a directory named as the folder, a message <id>.eml in it. A folder's id is its
// mailbox and path, encoded.
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

static class Exchange
{
	static readonly XNamespace S = "http://schemas.xmlsoap.org/soap/envelope/", T = "http://schemas.microsoft.com/exchange/services/2006/types",
		M = "http://schemas.microsoft.com/exchange/services/2006/messages";
	static readonly (string Id, string Name)[] WellKnownFolders = {
		("msgfolderroot", ""), ("inbox", "Inbox"), ("sentitems", "Sent Items"), ("drafts", "Drafts"), ("deleteditems", "Deleted Items"),
		("outbox", "Outbox"), ("junkemail", "Junk Email"), ("contacts", "Contacts"), ("calendar", "Calendar") };
	static readonly object StoreLock = new();
	static string Store, Domain;
	static long MaxMessageBytes;
	static JsonObject[] Mailboxes;

	// A refused request: its EWS response code and text.
	sealed class Refusal(string code, string text) : Exception(text)
	{
		public readonly string Code = code;
	}

	public static void Map(WebApplication app, string store)
	{
		JsonObject settings = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Exchange.json"))).AsObject();
		(Store, Domain, MaxMessageBytes) = (store, settings["domain"].ToString(), (long)settings["maxMessageBytes"]);
		Mailboxes = settings["mailboxes"].AsArray().Select(m => m.AsObject()).ToArray();

		app.MapPost("/EWS/Exchange.asmx", async (HttpContext c) => {
			JsonObject user = SignedIn(c.Request.Headers.Authorization.ToString());
			if (user == null) {
				c.Response.Headers.WWWAuthenticate = "Basic realm=\"" + c.Request.Host.Host + "\"";
				return Results.StatusCode(401);
			}
			XDocument request = await XDocument.LoadAsync(c.Request.Body, LoadOptions.None, c.RequestAborted);
			XElement operation = request.Root.Element(S + "Body").Elements().First();
			string name = operation.Name.LocalName, message = name == "GetUserAdminMailboxes" ? "ResponseMessage" : name + "ResponseMessage";
			XElement[] answers;
			lock (StoreLock) {
				try {
					string impersonated = request.Root.Element(S + "Header")?.Element(T + "ExchangeImpersonation")?.Descendants(T + "PrimarySmtpAddress").FirstOrDefault()?.Value;
					answers = Handle(operation, user, Acting(user, impersonated)).Select(content => new XElement(M + message,
						new XAttribute("ResponseClass", "Success"), new XElement(M + "ResponseCode", "NoError"), content)).ToArray();
				} catch (Refusal refusal) {
					answers = new[] { new XElement(M + message, new XAttribute("ResponseClass", "Error"),
						new XElement(M + "MessageText", refusal.Message), new XElement(M + "ResponseCode", refusal.Code)) };
				}
			}
			return Results.Text(new XElement(S + "Envelope", new XAttribute(XNamespace.Xmlns + "s", S), new XAttribute(XNamespace.Xmlns + "m", M),
				new XAttribute(XNamespace.Xmlns + "t", T), new XElement(S + "Body", new XElement(M + (name + "Response"), new XElement(M + "ResponseMessages", answers))))
				.ToString(), "text/xml; charset=utf-8");
		});
	}

	// The user whose Basic credentials the Authorization header holds, or null.
	static JsonObject SignedIn(string authorization)
	{
		if (!authorization.StartsWith("Basic "))
			return null;
		string[] login = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(':', 2);
		string name = login[0].StartsWith(Domain + "\\", StringComparison.OrdinalIgnoreCase) ? login[0].Substring(Domain.Length + 1) : login[0];
		JsonObject user = Mailboxes.FirstOrDefault(m => m["address"].ToString().Equals(name, StringComparison.OrdinalIgnoreCase)
			|| m["address"].ToString().Split('@')[0].Equals(name, StringComparison.OrdinalIgnoreCase));
		return login.Length == 2 && user?["password"]?.ToString() == login[1] ? user : null;
	}

	static JsonObject Mailbox(string address) =>
		Mailboxes.FirstOrDefault(m => m["address"].ToString().Equals(address, StringComparison.OrdinalIgnoreCase))
			?? throw new Refusal("ErrorNonExistentMailbox", "No mailbox with such SMTP address exists: " + address);

	static bool MayImpersonate(JsonObject user) => (bool?)user["impersonation"] == true;

	// The mailbox the request acts for: the user's own, or the one it impersonates where allowed.
	static string Acting(JsonObject user, string impersonated)
	{
		if (impersonated != null && !MayImpersonate(user))
			throw new Refusal("ErrorImpersonateUserDenied", "The account does not have permission to impersonate the requested user.");
		return Mailbox(impersonated ?? user["address"].ToString())["address"].ToString().ToLowerInvariant();
	}

	static IEnumerable<XElement> Handle(XElement operation, JsonObject user, string acting)
	{
		switch (operation.Name.LocalName) {
		case "GetFolder":
			return operation.Element(M + "FolderIds").Elements().Select(id => new XElement(M + "Folders", FolderXml(acting, Folder(id, acting)))).ToArray();
		case "FindFolder":
			return operation.Element(M + "ParentFolderIds").Elements().Select(id => Directory.GetDirectories(Folder(id, acting)).Order(StringComparer.Ordinal).ToArray())
				.Select(children => new XElement(M + "RootFolder", new XAttribute("TotalItemsInView", children.Length), new XAttribute("IncludesLastItemInRange", true),
					new XElement(T + "Folders", children.Select(d => FolderXml(acting, d))))).ToArray();
		case "CreateFolder":
			string parent = Folder(operation.Element(M + "ParentFolderId").Elements().First(), acting);
			return operation.Element(M + "Folders").Elements().Select(folder => {
				string name = folder.Element(T + "DisplayName")?.Value.Trim() ?? "";
				if (name.Length == 0 || name.Contains('/') || name == "." || name == "..")
					throw new Refusal("ErrorInvalidRequest", "The folder name is not valid: " + name);
				if (Directory.GetDirectories(parent).Any(d => Path.GetFileName(d).Equals(name, StringComparison.OrdinalIgnoreCase)))
					throw new Refusal("ErrorFolderExists", "A folder with the specified name already exists.");
				return new XElement(M + "Folders", FolderXml(acting, Directory.CreateDirectory(Path.Combine(parent, name)).FullName));
			}).ToArray();
		case "CreateItem":
			string into = Folder(operation.Element(M + "SavedItemFolderId").Elements().First(), acting);
			return operation.Element(M + "Items").Elements().Select(item => {
				byte[] mime = Convert.FromBase64String(item.Element(T + "MimeContent")?.Value ?? "");
				if (mime.Length > MaxMessageBytes)
					throw new Refusal("ErrorMessageSizeExceeded", "The message exceeds the maximum supported size.");
				long? quota = (long?)Mailbox(acting)["quotaBytes"];
				if (quota != null && Directory.GetFiles(Path.Combine(Store, acting), "*.eml", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length) + mime.Length > quota)
					throw new Refusal("ErrorQuotaExceeded", "The mailbox quota has been exceeded.");
				string id = Guid.NewGuid().ToString("N"), file = Path.Combine(into, id + ".eml");
				File.WriteAllBytes(file, mime);
				// PR_MESSAGE_DELIVERY_TIME (0x0E06) dates the message.
				string delivered = item.Elements(T + "ExtendedProperty").FirstOrDefault(p => (string)p.Element(T + "ExtendedFieldURI")?.Attribute("PropertyTag") == "0x0E06")?.Element(T + "Value")?.Value;
				if (delivered != null)
					File.SetLastWriteTimeUtc(file, DateTime.Parse(delivered, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal));
				return new XElement(M + "Items", new XElement(T + "Message", new XElement(T + "ItemId", new XAttribute("Id", id))));
			}).ToArray();
		case "GetUserAdminMailboxes":
			if (!MayImpersonate(user))
				throw new Refusal("ErrorAccessDenied", "The account does not have permission to list the mailboxes.");
			return new[] { new XElement(M + "mailboxes", Mailboxes.Select(m => new XElement(M + "mailbox",
				new XElement(M + "smtpAddress", m["address"].ToString()), new XElement(M + "displayName", m["displayName"].ToString())))) };
		}
		throw new Refusal("ErrorInvalidRequest", "The request is not supported: " + operation.Name.LocalName);
	}

	// The directory of the folder that a FolderId or DistinguishedFolderId names; only the mailbox
	// the request acts for is open to it. A mailbox gets its well-known folders on first use.
	static string Folder(XElement id, string acting)
	{
		string mailbox = acting, path;
		if (id.Name == T + "FolderId") {
			string[] parts = Encoding.UTF8.GetString(Convert.FromBase64String((string)id.Attribute("Id"))).Split('\n', 2);
			(mailbox, path) = (parts[0], parts.Length == 2 ? parts[1] : "");
		} else {
			mailbox = Mailbox(id.Element(T + "Mailbox")?.Element(T + "EmailAddress")?.Value ?? acting)["address"].ToString().ToLowerInvariant();
			path = WellKnownFolders.FirstOrDefault(f => f.Id == (string)id.Attribute("Id")).Name;
		}
		if (mailbox != acting)
			throw new Refusal("ErrorAccessDenied", "Access is denied. Check credentials and try again.");
		string root = Path.Combine(Store, mailbox), dir = path == null ? null : Path.GetFullPath(Path.Combine(root, path));
		foreach (var (_, name) in WellKnownFolders)
			Directory.CreateDirectory(Path.Combine(root, name));
		return Directory.Exists(dir) ? dir : throw new Refusal("ErrorFolderNotFound", "The specified folder could not be found in the store.");
	}

	static XElement FolderXml(string mailbox, string dir)
	{
		string path = Path.GetRelativePath(Path.Combine(Store, mailbox), dir);
		return new XElement(T + "Folder", new XElement(T + "FolderId", new XAttribute("Id", Convert.ToBase64String(Encoding.UTF8.GetBytes(mailbox + "\n" + path)))),
			new XElement(T + "DisplayName", path == "." ? "Top of Information Store" : Path.GetFileName(dir)));
	}
}
