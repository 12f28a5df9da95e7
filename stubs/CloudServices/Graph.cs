// Stands in for Microsoft Graph's mail part (/v1.0/me/... and /v1.0/users/{account}/...) as the
// program uses it: mail folders (well-known names such as inbox, drafts and sentitems; lists of ten
// with an @odata.nextLink; create, where a name already taken is refused; child folders) and
// messages (create with their attachments, attachments one by one, patch, move), for the bearer
// tokens that MicrosoftSignIn issued, answering as Graph does (a request over 4 MB is refused).
// Each account's mailbox is a directory of the store: a mail folder is a directory named as the
// folder, holding .folder.json; a message is <id>.json in its folder's directory.
using System.Text.Json.Nodes;

static class Graph
{
	const int PageSize = 10, MaxRequestBytes = 4 * 1024 * 1024;
	const string FolderFile = ".folder.json";
	static readonly (string WellKnown, string Name)[] WellKnownFolders = {
		("inbox", "Inbox"), ("drafts", "Drafts"), ("sentitems", "Sent Items"), ("deleteditems", "Deleted Items"),
		("junkemail", "Junk Email"), ("archive", "Archive"), ("outbox", "Outbox") };
	static readonly object StoreLock = new();

	public static void Map(WebApplication app, string store)
	{
		app.Map("/v1.0/{**path}", async (HttpContext c, string path) => {
			string account = MicrosoftSignIn.AccountOf(c.Request);
			if (account == null)
				return Error(401, "InvalidAuthenticationToken", "Access token is empty or invalid.");
			string[] s = path.Split('/');
			int at = s[0] == "me" ? 1 : s[0] == "users" && s.Length > 1 ? 2 : 0;
			if (at == 2 && !s[1].Equals(account, StringComparison.OrdinalIgnoreCase))
				return Error(403, "ErrorAccessDenied", "Access is denied. Check credentials and try again.");
			var body = new MemoryStream();
			await c.Request.Body.CopyToAsync(body);
			if (body.Length > MaxRequestBytes)
				return Error(413, "RequestEntityTooLarge", "The maximum request length supported is 4MB.");
			JsonObject json = body.Length > 0 ? JsonNode.Parse(body.ToArray()) as JsonObject : null;
			lock (StoreLock)
				return at == 0 ? Error(400, "BadRequest", "Resource not found for the segment '" + s[0] + "'.")
					: Handle(c.Request, Mailbox(store, account), s[at..], json);
		});
	}

	// mailFolders, mailFolders/{id}, mailFolders/{id}/childFolders, then [mailFolders/{id}/]messages,
	// messages/{id}, messages/{id}/attachments and messages/{id}/move.
	static IResult Handle(HttpRequest r, string root, string[] s, JsonObject body)
	{
		string folder = root;
		int i = 0;
		if (s[0] == "mailFolders") {
			if (s.Length == 1)
				return r.Method == "GET" ? List(r, root) : CreateFolder(root, root, body);
			if ((folder = FindFolder(root, s[1])) == null)
				return NotFound();
			if (s.Length == 2 && r.Method == "GET")
				return Results.Json(FolderJson(root, folder));
			if (s.Length == 3 && s[2] == "childFolders")
				return r.Method == "GET" ? List(r, folder) : CreateFolder(root, folder, body);
			i = 2;
		}
		if (s.Length <= i || s[i] != "messages")
			return Error(400, "BadRequest", "Unsupported request.");
		if (s.Length == i + 1)
			return r.Method == "POST" && folder != root ? SaveMessage(root, folder, body, 201) : Error(400, "BadRequest", "Unsupported request.");
		string file = (folder == root ? Directory.GetFiles(root, s[i + 1] + ".json", SearchOption.AllDirectories) : Directory.GetFiles(folder, s[i + 1] + ".json")).FirstOrDefault();
		if (file == null)
			return NotFound();
		JsonObject message = Read(file);
		switch (r.Method + " " + (s.Length > i + 2 ? s[i + 2] : "")) {
		case "PATCH ":
			foreach (var (key, value) in body)
				if (key != "id" && key != "parentFolderId" && key != "attachments")
					message[key] = value?.DeepClone();
			return SaveMessage(root, Path.GetDirectoryName(file), message, 200);
		case "POST attachments":
			body["id"] = Guid.NewGuid().ToString("N");
			(message["attachments"] as JsonArray ?? (JsonArray)(message["attachments"] = new JsonArray())).Add(body.DeepClone());
			SaveMessage(root, Path.GetDirectoryName(file), message, 200);
			return Results.Json(body, statusCode: 201);
		case "POST move":
			string to = FindFolder(root, body?["destinationId"]?.ToString() ?? "");
			if (to == null)
				return NotFound();
			// A moved message gets a new id, as in Graph.
			File.Delete(file);
			message.Remove("id");
			return SaveMessage(root, to, message, 201);
		}
		return Error(400, "BadRequest", "Unsupported request.");
	}

	// The account's mailbox, made with its well-known folders the first time.
	static string Mailbox(string store, string account)
	{
		string root = Path.Combine(store, account.ToLowerInvariant());
		if (!File.Exists(Path.Combine(root, FolderFile))) {
			WriteFolder(root, "Top of Information Store", "msgfolderroot");
			foreach (var (wellKnown, name) in WellKnownFolders)
				WriteFolder(Path.Combine(root, name), name, wellKnown);
		}
		return root;
	}

	static void WriteFolder(string dir, string name, string wellKnown)
	{
		Directory.CreateDirectory(dir);
		var folder = new JsonObject { ["id"] = Guid.NewGuid().ToString("N"), ["displayName"] = name };
		if (wellKnown != null)
			folder["wellKnownName"] = wellKnown;
		File.WriteAllText(Path.Combine(dir, FolderFile), folder.ToJsonString());
	}

	// The directory of the folder with this id or well-known name, or null.
	static string FindFolder(string root, string id) =>
		Directory.GetFiles(root, FolderFile, SearchOption.AllDirectories).Where(f => {
			JsonObject folder = Read(f);
			return folder["id"].ToString() == id || string.Equals(folder["wellKnownName"]?.ToString(), id, StringComparison.OrdinalIgnoreCase);
		}).Select(Path.GetDirectoryName).FirstOrDefault();

	static JsonObject FolderJson(string root, string dir)
	{
		JsonObject folder = Read(Path.Combine(dir, FolderFile));
		folder.Remove("wellKnownName");
		folder["parentFolderId"] = dir == root ? null : Read(Path.Combine(Path.GetDirectoryName(dir), FolderFile))["id"].ToString();
		folder["childFolderCount"] = Directory.GetDirectories(dir).Length;
		folder["totalItemCount"] = Directory.GetFiles(dir, "*.json").Count(f => Path.GetFileName(f) != FolderFile);
		folder["isHidden"] = false;
		return folder;
	}

	// A page of the folder's child folders: $top (ten unless given) from $skip.
	static IResult List(HttpRequest r, string parent)
	{
		string[] children = Directory.GetDirectories(parent).Order(StringComparer.Ordinal).ToArray();
		int top = int.TryParse(r.Query["$top"], out int t) ? t : PageSize, skip = int.TryParse(r.Query["$skip"], out int k) ? k : 0;
		var page = new JsonObject { ["value"] = new JsonArray(children.Skip(skip).Take(top).Select(d => (JsonNode)FolderJson(parent, d)).ToArray()) };
		if (skip + top < children.Length)
			page["@odata.nextLink"] = r.Scheme + "://" + r.Host + r.PathBase + r.Path + "?%24top=" + top + "&%24skip=" + (skip + top);
		return Results.Json(page);
	}

	static IResult CreateFolder(string root, string parent, JsonObject body)
	{
		string name = body?["displayName"]?.ToString().Trim();
		if (string.IsNullOrEmpty(name))
			return Error(400, "ErrorInvalidParameter", "The value of the displayName property is not valid.");
		if (Directory.GetDirectories(parent).Any(d => Read(Path.Combine(d, FolderFile))["displayName"].ToString().Equals(name, StringComparison.OrdinalIgnoreCase)))
			return Error(409, "ErrorFolderExists", "A folder with the specified name already exists.");
		string dir = Path.Combine(parent, name.Replace('/', '_'));
		WriteFolder(dir, name, null);
		return Results.Json(FolderJson(root, dir), statusCode: 201);
	}

	// Writes the message into the folder's directory, its attachments and itself given ids where
	// they have none.
	static IResult SaveMessage(string root, string folder, JsonObject message, int status)
	{
		if (message == null)
			return Error(400, "ErrorInvalidRequest", "Empty Payload. JSON content expected.");
		message["id"] ??= Guid.NewGuid().ToString("N");
		message["parentFolderId"] = Read(Path.Combine(folder, FolderFile))["id"].ToString();
		message["createdDateTime"] ??= DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
		foreach (JsonNode attachment in message["attachments"] as JsonArray ?? new JsonArray())
			attachment["id"] ??= Guid.NewGuid().ToString("N");
		File.WriteAllText(Path.Combine(folder, message["id"] + ".json"), message.ToJsonString());
		return Results.Json(message, statusCode: status);
	}

	static JsonObject Read(string file) => JsonNode.Parse(File.ReadAllText(file)).AsObject();

	static IResult NotFound() => Error(404, "ErrorItemNotFound", "The specified object was not found in the store.");

	static IResult Error(int status, string code, string message) =>
		Results.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }, statusCode: status);
}
