// Stands in for the Gmail API's users part (gmail/v1/users/{userId}/...) as the program uses it: the
// profile; labels (Gmail's system labels and the user's own: list, and create, where a name already
// taken is refused as Gmail refuses it); messages insert, the raw RFC 822 message sent by resumable
// upload (upload/gmail/v1/...) with its label ids, its internal date from its Date header when asked;
// and messages modify (labels added). It answers the bearer tokens that GoogleSignIn
// issued. Each account's mailbox is a directory of the store: labels.json holds the user's labels,
// messages/<id>.json each message in Gmail's raw format (id, labelIds, internalDate, raw).
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.Json.Nodes;

static class Gmail
{
	static readonly string[] SystemLabels = { "INBOX", "SENT", "DRAFT", "TRASH", "SPAM", "STARRED", "IMPORTANT", "UNREAD",
		"CATEGORY_PERSONAL", "CATEGORY_SOCIAL", "CATEGORY_PROMOTIONS", "CATEGORY_UPDATES", "CATEGORY_FORUMS", "CHAT" };
	static readonly object StoreLock = new();
	// The open resumable uploads: their account, metadata, whether the Date header dates the message, and the bytes so far.
	static readonly ConcurrentDictionary<string, (string Account, JsonObject Message, bool DateHeader, MemoryStream Data)> Uploads = new();

	public static void Map(WebApplication app, string store)
	{
		app.Map("/gmail/v1/users/{user}/{**path}", async (HttpContext c, string user, string path) => {
			string account = Account(c.Request, user, out IResult refused);
			if (account == null)
				return refused;
			JsonObject body = await ReadJson(c.Request);
			string[] s = path.Split('/');
			lock (StoreLock) {
				string root = Path.Combine(store, account.ToLowerInvariant());
				switch (c.Request.Method + " " + path) {
				case "GET profile":
					return Results.Json(new JsonObject { ["emailAddress"] = account, ["messagesTotal"] = Messages(root).Count() });
				case "GET labels":
					return Results.Json(new JsonObject { ["labels"] = new JsonArray(SystemLabels.Select(l => (JsonNode)new JsonObject {
						["id"] = l, ["name"] = l, ["type"] = "system" }).Concat(Labels(root).Select(l => l.DeepClone())).ToArray()) });
				case "POST labels":
					return CreateLabel(root, body);
				}
				if (c.Request.Method == "POST" && s.Length == 3 && s[0] == "messages" && s[2] == "modify") {
					string file = Path.Combine(root, "messages", Path.GetFileName(s[1]) + ".json");
					if (!File.Exists(file))
						return Error(404, "NOT_FOUND", "Requested entity was not found.");
					JsonObject message = JsonNode.Parse(File.ReadAllText(file)).AsObject();
					var ids = new List<string>(Ids(message["labelIds"]));
					string invalid = Ids(body?["addLabelIds"]).FirstOrDefault(id => !LabelExists(root, id));
					if (invalid != null)
						return Error(400, "INVALID_ARGUMENT", "Invalid label: " + invalid);
					ids.AddRange(Ids(body?["addLabelIds"]).Where(id => !ids.Contains(id)));
					message["labelIds"] = new JsonArray(ids.Select(id => (JsonNode)id).ToArray());
					File.WriteAllText(file, message.ToJsonString());
					return Results.Json(Summary(message));
				}
			}
			return Error(400, "INVALID_ARGUMENT", "Unsupported request.");
		});

		// The resumable upload: the first request carries the metadata and opens a session at the
		// address it answers with; the message's bytes follow there, in one or more ranges.
		app.MapMethods("/upload/gmail/v1/users/{user}/messages", new[] { "POST", "PUT" }, async (HttpContext c, string user) => {
			string account = Account(c.Request, user, out IResult refused);
			if (account == null)
				return refused;
			var q = c.Request.Query;
			if (string.IsNullOrEmpty(q["upload_id"])) {
				if (q["uploadType"] != "resumable")
					return Error(400, "INVALID_ARGUMENT", "Unsupported upload type.");
				JsonObject metadata = await ReadJson(c.Request) ?? new JsonObject();
				string invalid;
				lock (StoreLock)
					invalid = Ids(metadata["labelIds"]).FirstOrDefault(id => !LabelExists(Path.Combine(store, account.ToLowerInvariant()), id));
				if (invalid != null)
					return Error(400, "INVALID_ARGUMENT", "Invalid label: " + invalid);
				string id = Guid.NewGuid().ToString("N");
				Uploads[id] = (account, metadata, q["internalDateSource"] == "dateHeader", new MemoryStream());
				c.Response.Headers.Location = c.Request.Scheme + "://" + c.Request.Host + c.Request.Path + "?uploadType=resumable&upload_id=" + id;
				return Results.Ok();
			}
			if (!Uploads.TryGetValue(q["upload_id"], out var upload) || upload.Account != account)
				return Error(404, "NOT_FOUND", "No such upload session.");
			// Content-Range: "bytes <first>-<last>/<total>", or "bytes */<total>" with no bytes; the
			// total is "*" while it is not known.
			string[] range = c.Request.Headers.ContentRange.ToString().Replace("bytes ", "").Split('/');
			if (range.Length != 2 || range[0] != "*" && !range[0].StartsWith(upload.Data.Length + "-"))
				return Error(400, "INVALID_ARGUMENT", "Invalid Content-Range.");
			await Body(c.Request).CopyToAsync(upload.Data);
			if (range[1] == "*" || long.Parse(range[1]) > upload.Data.Length) {
				if (upload.Data.Length > 0)
					c.Response.Headers.Range = "bytes=0-" + (upload.Data.Length - 1);
				return Results.StatusCode(308);
			}
			Uploads.TryRemove(q["upload_id"], out _);
			lock (StoreLock)
				return Results.Json(Summary(Insert(Path.Combine(store, account.ToLowerInvariant()), upload.Message, upload.DateHeader, upload.Data.ToArray())));
		});
	}

	// The account of the request's bearer token when it may use the user's mailbox ("me" or its
	// address); else null, with the answer that refuses it.
	static string Account(HttpRequest r, string user, out IResult refused)
	{
		string account = GoogleSignIn.AccountOf(r);
		refused = account == null ? Error(401, "UNAUTHENTICATED", "Request had invalid authentication credentials.")
			: user != "me" && !user.Equals(account, StringComparison.OrdinalIgnoreCase) ? Error(403, "PERMISSION_DENIED", "Delegation denied for " + account)
			: null;
		return refused == null ? account : null;
	}

	// The request's body, which the client may send gzip-compressed.
	static Stream Body(HttpRequest r) => r.Headers.ContentEncoding == "gzip" ? new GZipStream(r.Body, CompressionMode.Decompress) : r.Body;

	static async Task<JsonObject> ReadJson(HttpRequest r)
	{
		var body = new MemoryStream();
		await Body(r).CopyToAsync(body);
		return body.Length > 0 ? JsonNode.Parse(body.ToArray()) as JsonObject : null;
	}

	static JsonArray Labels(string root)
	{
		string file = Path.Combine(root, "labels.json");
		return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsArray() : new JsonArray();
	}

	static bool LabelExists(string root, string id) => SystemLabels.Contains(id) || Labels(root).Any(l => l["id"].ToString() == id);

	static IEnumerable<string> Messages(string root) =>
		Directory.Exists(Path.Combine(root, "messages")) ? Directory.GetFiles(Path.Combine(root, "messages"), "*.json") : Enumerable.Empty<string>();

	static IEnumerable<string> Ids(JsonNode ids) => ids is JsonArray a ? a.Select(id => id.ToString()) : Enumerable.Empty<string>();

	// A label name is the user's once: another label of the same name, in any case, or a system
	// label's name is refused.
	static IResult CreateLabel(string root, JsonObject body)
	{
		string name = body?["name"]?.ToString().Trim();
		if (string.IsNullOrEmpty(name))
			return Error(400, "INVALID_ARGUMENT", "Invalid label name");
		JsonArray labels = Labels(root);
		if (SystemLabels.Contains(name, StringComparer.OrdinalIgnoreCase) || labels.Any(l => l["name"].ToString().Equals(name, StringComparison.OrdinalIgnoreCase)))
			return Error(409, "ALREADY_EXISTS", "Label name exists or conflicts");
		var label = new JsonObject { ["id"] = "Label_" + (labels.Count + 1), ["name"] = name, ["type"] = "user",
			["labelListVisibility"] = body["labelListVisibility"]?.ToString() ?? "labelShow", ["messageListVisibility"] = body["messageListVisibility"]?.ToString() ?? "show" };
		labels.Add(label);
		Directory.CreateDirectory(root);
		File.WriteAllText(Path.Combine(root, "labels.json"), labels.ToJsonString());
		return Results.Json(label.DeepClone());
	}

	static JsonObject Insert(string root, JsonObject metadata, bool dateHeader, byte[] raw)
	{
		DateTimeOffset date = DateTimeOffset.UtcNow;
		if (dateHeader && MimeKit.HeaderList.Load(new MemoryStream(raw))[MimeKit.HeaderId.Date] is string header)
			MimeKit.Utils.DateUtils.TryParse(header, out date);
		string id = Guid.NewGuid().ToString("N").Substring(0, 16);
		var message = new JsonObject { ["id"] = id, ["threadId"] = id, ["labelIds"] = new JsonArray(Ids(metadata["labelIds"]).Distinct().Select(l => (JsonNode)l).ToArray()),
			["internalDate"] = date.ToUnixTimeMilliseconds().ToString(), ["sizeEstimate"] = raw.Length,
			["raw"] = Convert.ToBase64String(raw).TrimEnd('=').Replace('+', '-').Replace('/', '_') };
		Directory.CreateDirectory(Path.Combine(root, "messages"));
		File.WriteAllText(Path.Combine(root, "messages", id + ".json"), message.ToJsonString());
		return message;
	}

	static JsonObject Summary(JsonObject message) =>
		new JsonObject { ["id"] = message["id"].ToString(), ["threadId"] = message["threadId"].ToString(), ["labelIds"] = message["labelIds"].DeepClone() };

	static IResult Error(int status, string reason, string message) =>
		Results.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = status, ["message"] = message, ["status"] = reason } }, statusCode: status);
}
