// Stand-in for the game's node server: the endpoints, answering from what they were sent and keeping users,
// saves, currencies, transactions, leaderboards, archives, notifications and collections in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	public class GameServerData
	{
		public class User
		{
			public string Uid;
			public string FacebookId;
			public string Name;
			public string SaveData;
			public double Created;
			public JsonObject Fields = new JsonObject();
			public Dictionary<string, int> Currency = new Dictionary<string, int> { { "jugs", 0 }, { "cash", 0 } };
			public List<JsonObject> Transactions = new List<JsonObject>();
		}

		private readonly object _Lock = new object();
		private int _NextId = 1;
		public readonly Dictionary<string, User> Users = new Dictionary<string, User>();
		public readonly Dictionary<string, Dictionary<string, JsonObject>> Leaderboards = new Dictionary<string, Dictionary<string, JsonObject>>();
		public readonly Dictionary<string, double> LeaderboardResets = new Dictionary<string, double>();
		public readonly Dictionary<string, string> Archives = new Dictionary<string, string>();
		public readonly List<JsonObject> Notifications = new List<JsonObject>();
		public readonly Dictionary<string, List<JsonObject>> Collections = new Dictionary<string, List<JsonObject>>();
		/// <summary>The config service (/products/fetch, /products/override) that runs beside the game server.</summary>
		public readonly ProductConfigService Products = new ProductConfigService();
		/// <summary>The product settings the config service hands out with /products/fetch.</summary>
		public JsonObject ProductConfig { get { return Products.ProductConfig; } set { Products.ProductConfig = value ?? new JsonObject(); } }
		public int ApiPort;
		public double SessionSeconds = 3600;
		public float DelayReturnSeconds = 5;

		private static readonly System.Text.Json.JsonSerializerOptions Json = new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public static double Now() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0; }

		public string Handle(string path, Dictionary<string, string> form, out int status)
		{
			status = 200;
			if (ProductConfigService.IsConfigPath(path))
			{
				return Products.Handle(path, form, out status);
			}
			if (path.StartsWith("/users/auth"))
			{
				return Login(path, form, ref status);
			}
			if (path == "/delay_return")
			{
				Thread.Sleep((int)(DelayReturnSeconds * 1000));
			}
			lock (_Lock)
			{
				JsonObject reply = Public(path, form);
				if (reply != null)
				{
					return reply.ToJsonString(Json);
				}
				JsonObject session = Parse(Get(form, "session")) as JsonObject;
				User user = null;
				JsonObject payload;
				if (session == null || !Users.TryGetValue((string)session["uid"] ?? string.Empty, out user))
				{
					payload = Error("No session", 1, false);
				}
				else if ((double)session["expiry"] < Now())
				{
					payload = Error("Session expired", 2, false);
				}
				else
				{
					payload = Private(path, form, user, ref status);
				}
				if (status == 404)
				{
					return "{\"error\":\"Unknown endpoint " + path + "\"}";
				}
				JsonObject envelope = new JsonObject { ["success"] = !payload.ContainsKey("error"), ["ts"] = Now(), ["timeInRoute"] = 0, ["payload"] = payload };
				if (user != null)
				{
					envelope["session"] = Session(user);
				}
				return envelope.ToJsonString(Json);
			}
		}

		private string Login(string path, Dictionary<string, string> form, ref int status)
		{
			string uid;
			if (path == "/users/authWithPlayfab")
			{
				// The sign-in stand-in's ticket is "<player id>-<session>"; the player id is the user's uid.
				string token = Get(form, "playfabToken");
				uid = token.Contains('-') ? token.Substring(0, token.IndexOf('-')) : token;
			}
			else if (path == "/users/authWithFacebook")
			{
				uid = "fb" + Get(form, "fbid");
			}
			else
			{
				uid = "m" + Get(form, "machine");
			}
			if (string.IsNullOrEmpty(uid) || uid == "fb" || uid == "m")
			{
				// The client reads any 200 login reply as a session, so a refused login is an HTTP error.
				status = 401;
				return Error("Missing credentials", 3, false).ToJsonString(Json);
			}
			lock (_Lock)
			{
				User user = GetOrCreate(uid);
				if (!string.IsNullOrEmpty(Get(form, "fbid")))
				{
					user.FacebookId = Get(form, "fbid");
				}
				if (!string.IsNullOrEmpty(Get(form, "name")))
				{
					user.Name = Get(form, "name");
				}
				return new JsonObject
				{
					["session"] = Session(user),
					["user"] = new JsonObject { ["uid"] = uid, ["dev"] = false },
					["userEpoch"] = user.Created
				}.ToJsonString(Json);
			}
		}

		private User GetOrCreate(string uid)
		{
			User user;
			if (!Users.TryGetValue(uid, out user))
			{
				user = new User { Uid = uid, Created = Now() };
				user.Fields["_id"] = "u" + (_NextId++).ToString("D8");
				Users[uid] = user;
			}
			return user;
		}

		private JsonObject Session(User user)
		{
			return new JsonObject { ["uid"] = user.Uid, ["expiry"] = Now() + SessionSeconds, ["apiHost"] = "127.0.0.1", ["apiPort"] = ApiPort.ToString() };
		}

		/// <summary>Public endpoints answer with their own JSON; null means the endpoint is private.</summary>
		private JsonObject Public(string path, Dictionary<string, string> form)
		{
			User user;
			switch (path)
			{
				case "/user/getData":
					// The id is a user's uid or, as the friends list and the stats window send it, a Facebook id.
					user = Users.Values.FirstOrDefault(u => u.Uid == Get(form, "id") || (u.FacebookId != null && u.FacebookId == Get(form, "id")));
					if (user == null)
					{
						return new JsonObject { ["uid"] = Get(form, "id"), ["data"] = "{\"ProfilesArray\":[]}" };
					}
					return new JsonObject { ["uid"] = user.Uid, ["data"] = user.SaveData ?? "{\"ProfilesArray\":[]}" };
				case "/user/purgeUser":
					Users.Remove(Get(form, "id") ?? string.Empty);
					return new JsonObject();
				case "/user/stompData":
					if (Users.TryGetValue(Get(form, "moveFromId") ?? string.Empty, out user))
					{
						GetOrCreate(Get(form, "moveToId")).SaveData = user.SaveData;
						return new JsonObject();
					}
					return new JsonObject { ["error"] = "No such user" };
				case "/mongo_find":
					return new JsonObject { ["results"] = new JsonArray(Collection(form).Where(d => Matches(d, Parse(Get(form, "query")) as JsonObject)).Select(d => d.DeepClone()).ToArray()) };
				case "/mongo_insert":
					Collection(form).Add((JsonObject)Parse(Get(form, "data")));
					return new JsonObject();
				case "/mongo_remove":
					return new JsonObject { ["removed"] = Collection(form).RemoveAll(d => Matches(d, Parse(Get(form, "query")) as JsonObject)) };
				case "/mongo_update":
					List<JsonObject> docs = Collection(form);
					JsonObject query = Parse(Get(form, "query")) as JsonObject;
					JsonObject data = (JsonObject)Parse(Get(form, "data"));
					List<JsonObject> hits = docs.Where(d => Matches(d, query)).ToList();
					if (hits.Count == 0 && (Parse(Get(form, "options")) as JsonObject)?["upsert"]?.GetValue<bool>() == true)
					{
						JsonObject doc = new JsonObject();
						docs.Add(doc);
						hits.Add(doc);
					}
					foreach (JsonObject doc in hits)
					{
						foreach (KeyValuePair<string, JsonNode> kvp in data)
						{
							doc[kvp.Key] = kvp.Value?.DeepClone();
						}
					}
					return new JsonObject { ["updated"] = hits.Count };
			}
			return null;
		}

		private JsonObject Private(string path, Dictionary<string, string> form, User user, ref int status)
		{
			string[] parts = path.Trim('/').Split('/');
			switch (path)
			{
				case "/user/load":
					if (string.IsNullOrEmpty(user.SaveData))
					{
						return new JsonObject();
					}
					return new JsonObject { ["data"] = Parse(user.SaveData) as JsonObject ?? (JsonNode)user.SaveData };
				case "/user/save":
					user.SaveData = Get(form, "data");
					return new JsonObject();
				case "/user/get":
					JsonObject fields = new JsonObject();
					foreach (JsonNode field in (Parse(Get(form, "fields")) as JsonArray) ?? new JsonArray())
					{
						string key = field.GetValue<string>();
						fields[key] = user.Fields[key]?.DeepClone() ?? (key == "migrateFlag" ? false : null);
					}
					return fields;
				case "/user/set":
					user.Fields[Get(form, "key")] = Parse(Get(form, "value")) ?? JsonValue.Create(Get(form, "value"));
					return new JsonObject();
				case "/user/getInfo":
					JsonArray users = new JsonArray();
					foreach (JsonNode id in (Parse(Get(form, "ids")) as JsonArray) ?? new JsonArray())
					{
						User other = Users.Values.FirstOrDefault(u => u.Uid == id.ToString() || u.FacebookId == id.ToString());
						if (other != null)
						{
							users.Add(new JsonObject { ["uid"] = other.Uid, ["name"] = other.Name ?? string.Empty, ["fbid"] = other.FacebookId ?? string.Empty });
						}
					}
					return new JsonObject { ["users"] = users };
				case "/user/deleteMe":
					Users.Remove(user.Uid);
					return new JsonObject();
				case "/user/migrateFBToPlayfab":
					user.Fields["migrateFlag"] = false;
					return new JsonObject();
				case "/archive/set":
					string archiveId = "a" + (_NextId++).ToString("D8");
					Archives[archiveId] = Get(form, "data");
					return new JsonObject { ["archive"] = archiveId };
				case "/archive/get":
					string archive;
					return Archives.TryGetValue(Get(form, "id") ?? string.Empty, out archive) ? new JsonObject { ["archive"] = archive } : Error("No such archive", 104, false);
				case "/registerNotification":
					JsonObject note = new JsonObject();
					foreach (KeyValuePair<string, string> kvp in form.Where(f => f.Key != "session"))
					{
						note[kvp.Key] = kvp.Value;
					}
					Notifications.Add(note);
					return new JsonObject();
				case "/removeNotificationRefForUser":
					Notifications.RemoveAll(n => (string)n["fbid"] == Get(form, "fbid") && (string)n["ref"] == Get(form, "ref"));
					return new JsonObject();
				case "/purchase/play/verify":
				case "/purchase/amazon/verify":
					// No store can be asked here, so no receipt is ever valid.
					return Error("Receipt could not be verified", 104, false);
				case "/purchase/apple/verify":
					return new JsonObject { ["appleError"] = "Receipt could not be verified" };
				case "/playfab/leaderboards":
					// A relative board is the slice of the board centred on the asking player.
					List<JsonNode> ranked = Ranked(Get(form, "statName")).ToList();
					int maxResults = Int(form, "maxResults", 25);
					int start = Get(form, "relative") == "True" || Get(form, "relative") == "true" ? Math.Max(0, ranked.FindIndex(e => (string)e["uid"] == user.Uid) - maxResults / 2) : Int(form, "startPosition");
					return new JsonObject { ["leaderboard"] = new JsonArray(ranked.Skip(start).Take(maxResults).Select(e =>
					{
						JsonObject profile = Collection("pfLeaderboards").FirstOrDefault(d => (string)d["uid"] == (string)e["uid"]);
						return (JsonNode)new JsonObject { ["uid"] = e["uid"]?.DeepClone(), ["name"] = e["name"]?.DeepClone(), ["score"] = e["score"]?.DeepClone(), ["position"] = (int)e["rank"] - 1, ["icon"] = (string)profile?["iconName"] ?? string.Empty, ["url"] = (string)profile?["imageUrl"] ?? string.Empty };
					}).ToArray()) };
				case "/test_error_payload":
					if (Get(form, "success") == "True" || Get(form, "success") == "true")
					{
						return new JsonObject { ["message"] = Get(form, "message"), ["object"] = Parse(Get(form, "object")) };
					}
					return Error(Get(form, "message"), 104, Get(form, "fatal") == "True" || Get(form, "fatal") == "true");
				case "/delay_return":
					return new JsonObject();
			}
			if (parts.Length == 3 && parts[0] == "currency" && user.Currency.ContainsKey(parts[1]))
			{
				return Currency(user, parts[1], parts[2], form, ref status);
			}
			if (parts.Length == 3 && parts[0] == "transactions" && user.Currency.ContainsKey(parts[1]))
			{
				List<JsonObject> list = user.Transactions.Where(t => (string)t["currency"] == parts[1]).ToList();
				if (parts[2] == "get")
				{
					bool onlyUnseen = Get(form, "onlyUnseen") == "True" || Get(form, "onlyUnseen") == "true";
					return new JsonObject { ["results"] = new JsonArray(list.Where(t => !onlyUnseen || !(bool)t["seen"]).Take(Int(form, "xlimit", 100)).Select(t => t.DeepClone()).ToArray()) };
				}
				if (parts[2] == "mark")
				{
					HashSet<string> ids = new HashSet<string>(((Parse(Get(form, "transactions")) as JsonArray) ?? new JsonArray()).Select(n => n.ToString()));
					list.Where(t => ids.Contains((string)t["_id"])).ToList().ForEach(t => t["seen"] = true);
					return new JsonObject();
				}
			}
			if (parts.Length == 3 && parts[0] == "leaderboards")
			{
				return Leaderboard(user, parts[1], parts[2], form, ref status);
			}
			status = 404;
			return null;
		}

		private JsonObject Currency(User user, string currency, string verb, Dictionary<string, string> form, ref int status)
		{
			if (verb == "get")
			{
				return new JsonObject { ["currency"] = user.Currency[currency] };
			}
			if (verb != "add" && verb != "spend")
			{
				status = 404;
				return null;
			}
			int amount = Int(form, "amount");
			int current = user.Currency[currency];
			if (Int(form, "currentAmount", current) != current)
			{
				return Error("Currency out of sync", 106, false);
			}
			if (amount < 0 || (verb == "spend" && amount > current))
			{
				return Error("Invalid amount", 104, false);
			}
			int next = verb == "add" ? current + amount : current - amount;
			user.Currency[currency] = next;
			user.Transactions.Add(new JsonObject
			{
				["_id"] = "t" + (_NextId++).ToString("D8"), ["currency"] = currency, ["note"] = Get(form, "message") ?? string.Empty,
				["reason"] = Int(form, "reason"), ["operator"] = user.Uid, ["timestamp"] = DateTime.UtcNow.ToString("o"),
				["value"] = verb == "add" ? amount : -amount, ["previousAmount"] = current, ["newAmount"] = next,
				["seen"] = Get(form, "seen") == "True" || Get(form, "seen") == "true", ["data"] = new JsonObject()
			});
			return new JsonObject { ["currency"] = next };
		}

		private JsonObject Leaderboard(User user, string name, string verb, Dictionary<string, string> form, ref int status)
		{
			Dictionary<string, JsonObject> board;
			if (!Leaderboards.TryGetValue(name, out board))
			{
				board = Leaderboards[name] = new Dictionary<string, JsonObject>();
			}
			switch (verb)
			{
				case "save":
					JsonObject entry;
					int score = Int(form, "score");
					if (!board.TryGetValue(user.Uid, out entry) || (int)entry["score"] < score)
					{
						board[user.Uid] = new JsonObject { ["uid"] = user.Uid, ["name"] = Get(form, "displayName") ?? user.Name ?? string.Empty, ["fbid"] = user.FacebookId ?? string.Empty, ["score"] = score };
					}
					return new JsonObject { ["score"] = (int)board[user.Uid]["score"] };
				case "me":
					return new JsonObject { ["score"] = board.ContainsKey(user.Uid) ? (int)board[user.Uid]["score"] : 0 };
				case "global":
					return new JsonObject { ["result"] = new JsonArray(Ranked(name).Take(Int(form, "limit", 50)).ToArray()) };
				case "friends":
					// The client sends its friends' Facebook ids as "friends".
					HashSet<string> ids = new HashSet<string>(((Parse(Get(form, "friends")) as JsonArray) ?? new JsonArray()).Select(n => n.ToString())) { user.FacebookId ?? user.Uid, user.Uid };
					return new JsonObject { ["result"] = new JsonArray(Ranked(name).Where(e => ids.Contains((string)e["fbid"]) || ids.Contains((string)e["uid"])).Take(Int(form, "limit", 50)).ToArray()) };
				case "lastReset":
					double reset;
					return new JsonObject { ["lastReset"] = LeaderboardResets.TryGetValue(name, out reset) ? reset : 0 };
				case "devFlood":
					int count = Int(form, "count", 30), start = Int(form, "start");
					for (int i = start; i < start + count; i++)
					{
						board["flood" + i] = new JsonObject { ["uid"] = "flood" + i, ["name"] = "Flood " + i, ["fbid"] = string.Empty, ["score"] = i };
					}
					return new JsonObject();
			}
			status = 404;
			return null;
		}

		private IEnumerable<JsonNode> Ranked(string name)
		{
			Dictionary<string, JsonObject> board;
			if (!Leaderboards.TryGetValue(name ?? string.Empty, out board))
			{
				return new JsonNode[0];
			}
			int rank = 1;
			return board.Values.OrderByDescending(e => (int)e["score"]).Select(e =>
			{
				JsonObject copy = (JsonObject)e.DeepClone();
				copy["rank"] = rank++;
				return (JsonNode)copy;
			}).ToList();
		}

		private List<JsonObject> Collection(Dictionary<string, string> form)
		{
			return Collection(Get(form, "collection") ?? string.Empty);
		}

		private List<JsonObject> Collection(string name)
		{
			List<JsonObject> docs;
			if (!Collections.TryGetValue(name, out docs))
			{
				docs = Collections[name] = new List<JsonObject>();
			}
			return docs;
		}

		/// <summary>Equality on each query key, or membership for {"$in": [...]}.</summary>
		private static bool Matches(JsonObject doc, JsonObject query)
		{
			if (query == null)
			{
				return true;
			}
			foreach (KeyValuePair<string, JsonNode> kvp in query)
			{
				JsonNode value = doc[kvp.Key];
				if (kvp.Value is JsonObject op && op["$in"] is JsonArray any)
				{
					if (value == null || !any.Any(a => a?.ToJsonString(Json) == value.ToJsonString(Json)))
					{
						return false;
					}
				}
				else if (value?.ToJsonString(Json) != kvp.Value?.ToJsonString(Json))
				{
					return false;
				}
			}
			return true;
		}

		public static JsonObject Error(string message, int code, bool fatal)
		{
			// "data" is an object holding the code: the framework reads error.data.code as a node, and the
			// game's handlers read error.data as text, which gives the object's JSON.
			return new JsonObject { ["error"] = new JsonObject { ["message"] = message, ["data"] = new JsonObject { ["code"] = code }, ["fatal"] = fatal } };
		}

		private static string Get(Dictionary<string, string> form, string key)
		{
			string value;
			return form.TryGetValue(key, out value) ? value : null;
		}

		private static int Int(Dictionary<string, string> form, string key, int fallback = 0)
		{
			int value;
			return int.TryParse(Get(form, key), out value) ? value : fallback;
		}

		private static JsonNode Parse(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			try
			{
				return JsonNode.Parse(text);
			}
			catch (System.Text.Json.JsonException)
			{
				return null;
			}
		}
	}
}
