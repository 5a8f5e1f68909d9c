// Stands in for the CalraTo server's database and the CRM data behind it: state seeded from the data folder, kept in memory.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace CalraToServer
{
    public class ServerState
    {
        class Token { public int Account; public string Client; public DateTime Expires; }

        readonly Dictionary<string, Token> m_AccessTokens = new Dictionary<string, Token>();
        readonly Dictionary<string, Token> m_RefreshTokens = new Dictionary<string, Token>();
        int m_NextId = 1000, m_Etag;

        public string Root { get; }
        public int TokenSeconds { get; }
        public int RefreshDays { get; }
        public List<JsonObject> Accounts { get; }
        public JsonObject Store { get; }
        public DateTime StoreModified { get; set; }
        public JsonObject Assets { get; }
        public List<JsonObject> Meetings { get; }
        public JsonObject Pipedrive { get; }
        public JsonObject Salesforce { get; }
        public JsonObject Shared { get; }
        public JsonArray Localizations { get; }
        public Dictionary<string, JsonObject> Devices { get; } = new Dictionary<string, JsonObject>();
        public Dictionary<string, JsonObject> BugReports { get; } = new Dictionary<string, JsonObject>();
        public HashSet<string> DoneCrmEvents { get; } = new HashSet<string>();
        /// <summary>Bytes a second the store's files are sent at (0: as fast as the line goes).</summary>
        public long DownloadRate { get; set; }

        public ServerState(string dataFolder)
        {
            Root = Path.GetFullPath(dataFolder);
            var settings = Load("server.json");
            TokenSeconds = (int)settings["TokenLifetimeSeconds"];
            RefreshDays = (int)settings["RefreshTokenLifetimeDays"];
            Accounts = ((JsonArray)Load("accounts.json")).Select(x => x.AsObject()).ToList();
            Store = Load("store.json").AsObject();
            StoreModified = File.GetLastWriteTimeUtc(Path.Combine(Root, "store.json"));
            foreach (var file in Flatten(Store).Where(x => (int)x["Type"] == 0))
                foreach (var conversion in file["Convertions"].AsArray())
                    conversion["Size"] = DataFile("files", file["Id"].ToString(), $"{file["Version"]}_{conversion["Quality"]}.aiv") is string p ? new FileInfo(p).Length : 0;
            Assets = Load("assets.json").AsObject();
            Meetings = ((JsonArray)Load("meetings.json")).Select(x => x.AsObject()).ToList();
            Meetings.ForEach(x => x["@odata.etag"] = NextEtag());
            DoneCrmEvents.UnionWith(Meetings.SelectMany(x => x["Exports"].AsArray()).Select(x => $"{x["Crm"]}:{x["CrmKey"]}"));
            m_NextId = Math.Max(m_NextId, Meetings.Select(x => (int)x["Id"] + 1).DefaultIfEmpty(0).Max());
            Pipedrive = Load("pipedrive.json").AsObject();
            Salesforce = Load("salesforce.json").AsObject();
            Shared = Load("shared.json").AsObject();
            Localizations = Load("localizations.json").AsArray();
        }

        JsonNode Load(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(Root, name)));

        public int NextId() => m_NextId++;

        public string NextEtag() => $"W/\"{++m_Etag}\"";

        /// <summary>Full path of an existing file under the data folder, or null.</summary>
        public string DataFile(params string[] parts)
        {
            string path = Path.GetFullPath(Path.Combine(Root, Path.Combine(parts)));
            return path.StartsWith(Root + Path.DirectorySeparatorChar) && File.Exists(path) ? path : null;
        }

        public static IEnumerable<JsonObject> Flatten(JsonObject node) =>
            new[] { node }.Concat((node["Items"]?.AsArray() ?? new JsonArray()).SelectMany(x => Flatten(x.AsObject())));

        public JsonObject StoreItem(Func<JsonObject, bool> match) => Flatten(Store).FirstOrDefault(match);

        public JsonObject Account(int id) => Accounts.FirstOrDefault(x => (int)x["Id"] == id);

        public JsonObject AccountByName(string name) =>
            Accounts.FirstOrDefault(x => string.Equals((string)x["Email"], name?.Trim(), StringComparison.OrdinalIgnoreCase));

        public bool HasClaim(JsonObject account, string claim) => account["ClaimTypes"].AsArray().Any(x => (string)x == claim);

        public JsonObject IssueTokens(JsonObject account, string client)
        {
            int id = (int)account["Id"];
            var expires = DateTime.UtcNow.AddSeconds(TokenSeconds);
            string access = NewToken(), refresh = NewToken();
            m_AccessTokens[access] = new Token { Account = id, Client = client, Expires = expires };
            m_RefreshTokens[refresh] = new Token { Account = id, Client = client, Expires = DateTime.UtcNow.AddDays(RefreshDays) };
            return new JsonObject
            {
                ["access_token"] = access, ["token_type"] = "bearer", ["expires_in"] = TokenSeconds, ["refresh_token"] = refresh,
                ["account_id"] = id, ["userName"] = (string)account["Email"], ["expires"] = new DateTimeOffset(expires).ToUnixTimeMilliseconds(),
            };
        }

        /// <summary>The account a refresh token was issued to; the token is used up.</summary>
        public JsonObject Refresh(string refreshToken, string client) =>
            refreshToken != null && m_RefreshTokens.Remove(refreshToken, out var t) && t.Expires > DateTime.UtcNow && t.Client == client ? Account(t.Account) : null;

        public JsonObject Authorize(string header) =>
            header != null && header.StartsWith("Bearer ") && m_AccessTokens.TryGetValue(header.Substring(7).Trim(), out var t) && t.Expires > DateTime.UtcNow ? Account(t.Account) : null;

        static string NewToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
