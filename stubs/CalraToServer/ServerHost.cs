// Stands in for the CalraTo server: OAuth token endpoint, REST/OData API, company file store, asset bundles,
// CRM bridges (Pipedrive, Salesforce) with their sign-in pages, and the portal pages, on a loopback address.
using System.Net;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace CalraToServer
{
    public sealed class ServerHost : IAsyncDisposable, IDisposable
    {
        record Req(HttpContext C, JsonObject Acc, JsonNode Body, IFormCollection Form)
        {
            public string Q(string key) => C.Request.Query[key].ToString();
            public int AccId => (int)Acc["Id"];
            public string Route(string key) => C.Request.RouteValues[key]?.ToString() ?? "";
        }

        static readonly Dictionary<string, string> s_CrmClaims = new Dictionary<string, string> { ["Salesforce"] = "calrato/sftoken", ["Pipedrive"] = "calrato/pdtoken" };

        readonly WebApplication m_App;

        public string Address { get; }

        public ServerState State { get; }

        public static string DefaultDataFolder => Path.Combine(AppContext.BaseDirectory, "data");

        ServerHost(WebApplication app, ServerState state)
        {
            m_App = app;
            State = state;
            Address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        }

        /// <summary>Starts the server on <paramref name="url"/> (port 0 = a free port; see <see cref="Address"/>).</summary>
        public static async Task<ServerHost> StartAsync(string url, string dataFolder)
        {
            var state = new ServerState(dataFolder);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = state.Root });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            app.Use((c, next) => { c.Request.Path = new PathString(Regex.Replace(c.Request.Path.Value ?? "/", "/{2,}", "/")); return next(c); });
            app.UseRouting();
            MapRoutes(app, state);
            await app.StartAsync();
            return new ServerHost(app, state);
        }

        public Task WaitForShutdownAsync() => m_App.WaitForShutdownAsync();

        public async ValueTask DisposeAsync()
        {
            await m_App.StopAsync();
            await m_App.DisposeAsync();
        }

        public void Dispose() => DisposeAsync().AsTask().GetAwaiter().GetResult();

        static readonly JsonSerializerOptions s_Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static IResult Json(JsonNode node, int status = 200) => Results.Content(node?.ToJsonString(s_Json) ?? "null", "application/json; charset=utf-8", null, status);

        static IResult Error(int status, string message) => Json(new JsonObject { ["Message"] = message }, status);

        static IResult Invalid(string field, string message) =>
            Json(new JsonObject { ["Message"] = "The request is invalid.", ["ModelState"] = new JsonObject { [field] = new JsonArray(message) } }, 400);

        static IResult OAuthError(string error, string description) => Json(new JsonObject { ["error"] = error, ["error_description"] = description }, 400);

        static IResult Html(string title, string body) =>
            Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{title}</title></head><body><h1>{title}</h1>{body}</body></html>", "text/html; charset=utf-8");

        static IResult SendFile(string path) => path == null ? Error(404, "File not found.") : Results.File(path, "application/octet-stream", enableRangeProcessing: true);

        /// <summary>Sends a file at a rate of bytes a second, as over a slow line, in tenths of a second.</summary>
        static IResult SendSlowly(HttpContext c, string path, long rate)
        {
            c.Response.ContentLength = new FileInfo(path).Length;
            return Results.Stream(async body =>
            {
                using var file = File.OpenRead(path);
                var buffer = new byte[Math.Max(1, rate / 10)];
                try
                {
                    for (int read; (read = await file.ReadAsync(buffer, c.RequestAborted)) > 0; await Task.Delay(100, c.RequestAborted))
                        await body.WriteAsync(buffer.AsMemory(0, read), c.RequestAborted);
                }
                catch (Exception) when (c.RequestAborted.IsCancellationRequested) { }
            }, "application/octet-stream");
        }

        static int Int(string text, int fallback) => int.TryParse(text, out int value) ? value : fallback;

        static JsonObject Clone(JsonObject node) => JsonNode.Parse(node.ToJsonString()).AsObject();

        /// <summary>Orders by a spec like "due_date ASC,due_time ASC" (ordinal, on the JSON values' text).</summary>
        static IEnumerable<JsonObject> Sort(IEnumerable<JsonObject> items, string spec)
        {
            IOrderedEnumerable<JsonObject> sorted = null;
            foreach (var part in spec.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var words = part.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Func<JsonObject, string> key = x => x[words[0]]?.ToString() ?? "";
                bool desc = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                sorted = sorted == null
                    ? (desc ? items.OrderByDescending(key, StringComparer.Ordinal) : items.OrderBy(key, StringComparer.Ordinal))
                    : (desc ? sorted.ThenByDescending(key, StringComparer.Ordinal) : sorted.ThenBy(key, StringComparer.Ordinal));
            }
            return sorted ?? items;
        }

        static void MapRoutes(WebApplication app, ServerState s)
        {
            void Map(string method, string pattern, Func<Req, IResult> handler, bool auth = true) =>
                app.MapMethods(pattern, method == "GET" ? new[] { "GET", "HEAD" } : new[] { method }, async (HttpContext c) =>
                {
                    JsonObject acc;
                    lock (s) acc = s.Authorize(c.Request.Headers.Authorization.ToString());
                    if (auth && acc == null)
                    {
                        c.Response.Headers.WWWAuthenticate = "Bearer";
                        return Error(401, "Authorization has been denied for this request.");
                    }
                    JsonNode body = null;
                    IFormCollection form = null;
                    if (c.Request.HasFormContentType)
                        form = await c.Request.ReadFormAsync();
                    else if (method != "GET")
                    {
                        string text = await new StreamReader(c.Request.Body).ReadToEndAsync();
                        try { body = text.Trim().Length > 0 ? JsonNode.Parse(text) : null; }
                        catch (JsonException) { return Error(400, "The request body is not valid JSON."); }
                    }
                    lock (s) return handler(new Req(c, acc, body, form));
                });

            // Server reachability (connection test) and ping.
            Map("GET", "/", r => Results.Text("CalraTo server"), false);
            Map("GET", "/api/server/ping", r => Json(new JsonObject { ["ServerTime"] = DateTimeOffset.UtcNow }), false);

            // OAuth token endpoint: password and refresh_token grants.
            Map("POST", "/token", r =>
            {
                if (r.Form == null)
                    return OAuthError("invalid_request", "The request must be form encoded.");
                string grant = r.Form["grant_type"], client = r.Form["client_id"];
                JsonObject account;
                if (grant == "password")
                {
                    account = s.AccountByName(r.Form["username"]);
                    if (account == null || (string)account["Password"] != r.Form["password"])
                        return OAuthError("invalid_grant", "The user name or password is incorrect.");
                }
                else if (grant == "refresh_token")
                {
                    if ((account = s.Refresh(r.Form["refresh_token"], client)) == null)
                        return OAuthError("invalid_grant", "The refresh token is invalid or has expired.");
                }
                else
                    return OAuthError("unsupported_grant_type", "The grant type is not supported.");
                return Json(s.IssueTokens(account, client));
            }, false);

            // Account.
            Map("GET", "/api/Account/Info", r =>
            {
                var info = Clone(r.Acc);
                info.Remove("Password");
                return Json(info);
            });
            Map("POST", "/api/Account/ChangePassword", r =>
            {
                if (r.Form == null || r.Form["IdAccount"] != r.AccId.ToString())
                    return Invalid("IdAccount", "The account does not match the signed-in user.");
                if ((string)r.Acc["Password"] != r.Form["OldPassword"])
                    return Invalid("Password", "Incorrect password.");
                string password = r.Form["Password"];
                if (password.Length < 6)
                    return Invalid("Password", "The Password must be at least 6 characters long.");
                r.Acc["Password"] = password;
                return Json(new JsonObject());
            });
            Map("GET", "/api/account/Image/{id:int}", r => SendFile(s.DataFile("avatars", r.Route("id") + ".png")));
            Map("POST", "/api/Devices/Register", r =>
            {
                string osId = (string)r.Body?["Id"];
                if (string.IsNullOrEmpty(osId))
                    return Invalid("Id", "The Id field is required.");
                if (!s.Devices.TryGetValue(osId, out var device))
                    s.Devices[osId] = device = new JsonObject { ["IdDevice"] = s.NextId() };
                device["Name"] = (string)r.Body["Name"];
                device["DeviceType"] = (int?)r.Body["DeviceType"];
                device["IdAccount"] = r.AccId;
                return Json((int)device["IdDevice"]);
            });

            // Localizations.
            Map("GET", "/api/localizations", r =>
            {
                if (r.Q("name") != "clientapp")
                    return Error(404, "Unknown localization set.");
                if (r.Q("key") == "")
                    return Json(s.Localizations);
                var entry = s.Localizations.FirstOrDefault(x => (string)x["RowKey"] == r.Q("key"));
                return entry == null ? Error(404, "Unknown localization key.") : Json(entry.DeepClone());
            }, false);

            // Company file store: tree, file bytes, thumbnails, folder backgrounds.
            Map("GET", "/api/Files", r =>
            {
                if (r.Q("idAccount") != r.AccId.ToString())
                    return Error(403, "The store belongs to another account.");
                if (r.Q("store") != "2")
                    return Error(404, "Store not found.");
                r.C.Response.Headers.LastModified = s.StoreModified.ToString("R");
                return Json(s.Store);
            });
            Map("GET", "/api/Files/download/{id:int}", r =>
            {
                int id = int.Parse(r.Route("id"));
                var file = s.StoreItem(x => (int)x["Type"] == 0 && (int)x["Id"] == id);
                if (file == null)
                    return Error(404, "File not found.");
                string version = r.Q("version") == "" ? file["Version"].ToString() : r.Q("version");
                string path = s.DataFile("files", id.ToString(), $"{version}_{Int(r.Q("prefferedQuality"), 0)}.aiv") ?? s.DataFile("files", id.ToString(), version + "_0.aiv");
                return s.DownloadRate > 0 && path != null && HttpMethods.IsGet(r.C.Request.Method) ? SendSlowly(r.C, path, s.DownloadRate) : SendFile(path);
            });
            Map("GET", "/api/Files/Thumbnail", r => s.StoreItem(x => (string)x["Path"] == r.Q("storePath")) == null
                ? Error(404, "File not found.") : SendFile(s.DataFile("thumbnails", r.Q("storePath") + ".png")));
            Map("GET", "/api/Files/directory-background", r => s.StoreItem(x => (int)x["Type"] == 1 && (string)x["Path"] == r.Q("storePath")) == null
                ? Error(404, "Folder not found.") : SendFile(s.DataFile("backgrounds", (r.Q("storePath") == "" ? "_root" : r.Q("storePath")) + ".png")));

            // Asset bundles: list per stage with the platform's file sizes, download through the server or from the bundle host.
            Map("GET", "/api/files/assets", r =>
            {
                if (s.Assets[r.Q("stage")] is not JsonArray bundles)
                    return Error(404, "Unknown stage.");
                var result = new JsonArray();
                foreach (var bundle in bundles.Select(x => Clone(x.AsObject())))
                {
                    string url = (string)bundle["AssetUrl"], name = url.Split('/').Last();
                    string folder = url.Substring(0, url.Length - name.Length), file = $"{name}_v{r.Q("apiVersion")}_{r.Q("platform")}.unity3d";
                    string path = s.DataFile("bundles", r.Q("stage"), folder, r.Q("apiVersion"), file)
                        ?? s.DataFile("bundles", r.Q("stage").Replace("asset-bundles", "asset-bundles-xr"), folder, r.Q("apiVersion"), file); // an XR file's bundle
                    if (path != null)
                        bundle["Size"] = new FileInfo(path).Length;
                    result.Add(bundle);
                }
                return Json(result);
            });
            Map("GET", "/api/AssetBundle/Download", r => Uri.TryCreate(r.Q("url"), UriKind.Absolute, out var uri)
                ? SendFile(s.DataFile("bundles", WebUtility.UrlDecode(uri.AbsolutePath).TrimStart('/'))) : Error(400, "The url is not valid."));
            Map("GET", "/{stage:regex(^asset-bundles(-xr)?(-stage)?$)}/{**path}", r =>
                SendFile(s.DataFile("bundles", r.Route("stage"), r.Route("path"))), false);

            // Meetings: OData list and patch, REST post and patch (CRM meetings).
            Map("GET", "/odata/Meetings", r =>
            {
                string filter = r.Q("$filter");
                var owner = Regex.Match(filter, @"IdOwner eq (\d+)");
                int idOwner = owner.Success ? int.Parse(owner.Groups[1].Value) : r.AccId;
                // Of $filter this stub reads only an "IdOwner eq N" clause and the text
                // "IdFileLink eq null" and ignores the rest, unlike OData, where the service
                // applies the whole filter expression.
                var meetings = s.Meetings.Where(x => idOwner == r.AccId && (int)x["IdOwner"] == idOwner && (!filter.Contains("IdFileLink eq null") || x["IdFileLink"] == null));
                // Sorts on each value's text, so an Id of 10 comes before 9, unlike OData, which
                // orders $orderby by the property's typed value.
                meetings = Sort(meetings, r.Q("$orderby")).Skip(Int(r.Q("$skip"), 0)).Take(Int(r.Q("$top"), int.MaxValue));
                var select = Regex.Replace(r.Q("$select"), @"\([^)]*\)", "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Concat(Regex.Replace(r.Q("$expand"), @"\((?>[^()]+|\((?<d>)|\)(?<-d>))*\)", "").Split(',', StringSplitOptions.TrimEntries)).Append("@odata.etag").ToHashSet();
                var value = new JsonArray();
                foreach (var meeting in meetings.Select(Clone))
                {
                    foreach (var name in meeting.Select(x => x.Key).ToList().Where(x => r.Q("$select") != "" && !select.Contains(x)))
                        meeting.Remove(name);
                    foreach (var pm in meeting["PresentationMeetings"]?.AsArray() ?? new JsonArray())
                    {
                        var file = s.StoreItem(x => (int)x["Type"] == 0 && (int)x["Id"] == ((int?)pm["IdContentMetadata"] ?? -1));
                        pm["ContentMetadata"] = new JsonObject { ["Filename"] = (string)file?["Name"] ?? (string)pm["FileName"], ["IsDeleted"] = file == null };
                    }
                    value.Add(meeting);
                }
                return Json(new JsonObject { ["@odata.context"] = $"{r.C.Request.Scheme}://{r.C.Request.Host}/odata/$metadata#Meetings", ["value"] = value });
            });
            Map("PATCH", "/odata/Meetings({id:int})", r =>
            {
                int id = int.Parse(r.Route("id"));
                return Patch(s, r, s.Meetings.FirstOrDefault(x => (int)x["Id"] == id && (int)x["IdOwner"] == r.AccId));
            });
            Map("PATCH", "/api/Meeting", r =>
            {
                int id = (int?)r.Body?["Id"] ?? 0;
                string crmId = (string)r.Body?["CrmExport"]?["Id"];
                return Patch(s, r, s.Meetings.FirstOrDefault(x => (int)x["IdOwner"] == r.AccId
                    && (id > 0 ? (int)x["Id"] == id : crmId != null && x["Exports"].AsArray().Any(e => (string)e["CrmKey"] == crmId))));
            });
            Map("POST", "/api/Meeting", r =>
            {
                if (r.Body is not JsonObject meeting || string.IsNullOrEmpty((string)meeting["ClientId"]))
                    return Invalid("ClientId", "The ClientId field is required.");
                string clientId = (string)meeting["ClientId"];
                var existing = s.Meetings.FirstOrDefault(x => (string)x["ClientId"] == clientId);
                if (existing != null)
                    return Json(new JsonObject { [clientId] = (int)existing["Id"] });
                meeting = Clone(meeting);
                int id = s.NextId();
                meeting["Id"] = id;
                meeting["IdOwner"] = r.AccId;
                meeting["@odata.etag"] = s.NextEtag();
                meeting.Remove("LocalDbId");
                meeting.Remove("Synced");
                meeting["PresentationMeetings"] ??= new JsonArray();
                var exports = new JsonArray();
                if (meeting["CrmExport"] is JsonObject crm)
                {
                    string provider = (string)crm["Provider"], crmId = (string)crm["Id"];
                    exports.Add(new JsonObject
                    {
                        ["IdMeeting"] = id, ["Crm"] = provider, ["CrmKey"] = crmId, ["CreatedOnUtc"] = DateTime.UtcNow, ["CrmEntityType"] = provider == "Salesforce" ? "Event" : "activity",
                        ["EventId"] = crmId, ["WhoId"] = (string)crm["Data"]?["WhoId"], ["WhatId"] = (string)crm["Data"]?["WhatId"],
                    });
                    s.DoneCrmEvents.Add(provider + ":" + crmId);
                }
                meeting["Exports"] = exports;
                s.Meetings.Add(meeting);
                return Json(new JsonObject { [clientId] = id });
            });

            // CRM planned meetings.
            Map("GET", "/api/pipedrive/meetings", r =>
            {
                if (!s.HasClaim(r.Acc, s_CrmClaims["Pipedrive"]))
                    return Json(new JsonObject { ["success"] = false, ["error"] = "Pipedrive is not connected." }, 403);
                bool isDone = r.Q("isDone") == "true";
                var activities = (s.Pipedrive[r.AccId.ToString()]?.AsArray() ?? new JsonArray()).Select(x => x.AsObject())
                    .Where(x => ((bool?)x["done"] == true || s.DoneCrmEvents.Contains("Pipedrive:" + x["id"])) == isDone && string.CompareOrdinal((string)x["due_date"], r.Q("startDate")) >= 0);
                var all = Sort(activities, r.Q("sort")).ToList();
                int start = Int(r.Q("start"), 0), limit = Int(r.Q("limit"), 100);
                var page = all.Skip(start).Take(limit).Select(x => (JsonNode)Clone(x)).ToArray();
                bool more = start + limit < all.Count;
                return Json(new JsonObject
                {
                    ["success"] = true, ["data"] = page.Length == 0 ? null : new JsonArray(page),
                    ["additional_data"] = new JsonObject { ["pagination"] = new JsonObject { ["start"] = start, ["limit"] = limit, ["more_items_in_collection"] = more, ["next_start"] = more ? start + limit : null } },
                });
            });
            Map("GET", "/api/Salesforce/EventsAll", r =>
            {
                if (!s.HasClaim(r.Acc, s_CrmClaims["Salesforce"]))
                    return Error(403, "Salesforce is not connected.");
                bool isDone = r.Q("isDone") == "true";
                var events = (s.Salesforce[r.AccId.ToString()]?.AsArray() ?? new JsonArray()).Select(x => x.AsObject())
                    .Where(x => s.DoneCrmEvents.Contains("Salesforce:" + x["Id"]) == isDone && string.CompareOrdinal((string)x["StartDateTime"], r.Q("startDate")) >= 0);
                events = Sort(events, $"{(r.Q("orderByEntity") == "" ? "StartDateTime" : r.Q("orderByEntity"))} {(r.Q("desc") == "true" ? "desc" : "asc")}");
                return Json(new JsonArray(events.Skip(Int(r.Q("skip"), 0)).Take(Int(r.Q("top"), int.MaxValue)).Select(x => (JsonNode)Clone(x)).ToArray()));
            });

            // Content shared with the user.
            Map("GET", "/api/content/shared", r =>
            {
                var result = new JsonArray();
                foreach (int id in s.Shared[r.AccId.ToString()]?.AsArray().Select(x => (int)x) ?? Enumerable.Empty<int>())
                    if (s.StoreItem(x => (int)x["Type"] == 0 && (int)x["Id"] == id) is JsonObject file)
                        result.Add(new JsonObject
                        {
                            ["Id"] = id, ["FileName"] = Path.GetFileNameWithoutExtension((string)file["Name"]), ["FileExtension"] = Path.GetExtension((string)file["Name"]),
                            ["Size"] = (long?)file["Convertions"]?.AsArray().FirstOrDefault()?["Size"] ?? 0,
                        });
                return Json(result);
            });

            // Bug reports and their attachments.
            Map("POST", "/api/BugReports2", r =>
            {
                if (r.Body is not JsonObject report || string.IsNullOrWhiteSpace((string)report["Description"]))
                    return Invalid("Description", "The Description field is required.");
                report = Clone(report);
                report["Id"] = s.NextId().ToString();
                report["IdAccount"] = r.AccId;
                s.BugReports[(string)report["Id"]] = report;
                return Json(report);
            });
            Map("POST", "/api/BugReports/AttachFile", r =>
            {
                if (!s.BugReports.TryGetValue(r.Q("id"), out var report) || (int)report["IdAccount"] != r.AccId)
                    return Error(404, "Bug report not found.");
                long size = r.Form?.Files["bug_report"]?.Length ?? (r.Form != null && r.Form.TryGetValue("bug_report", out var field) ? field.ToString().Length : -1);
                if (size < 0)
                    return Invalid("bug_report", "The attachment is required.");
                report["AttachmentSize"] = size;
                return Json(new JsonObject());
            });

            // CRM sign-in pages for the external login (web view on mobile, ExternalProviderLogin on Windows).
            Map("GET", "/Account/ExternalLogin", r => !s_CrmClaims.ContainsKey(r.Q("provider")) ? Error(400, "Unknown provider.") : Html($"Sign in with {WebUtility.HtmlEncode(r.Q("provider"))}",
                $"<form method=\"post\"><input type=\"hidden\" name=\"provider\" value=\"{WebUtility.HtmlEncode(r.Q("provider"))}\"><input type=\"hidden\" name=\"clientId\" value=\"{WebUtility.HtmlEncode(r.Q("clientId"))}\">" +
                "<input name=\"email\" placeholder=\"E-mail\"><input name=\"password\" type=\"password\" placeholder=\"Password\"><button>Sign in</button></form>"), false);
            Map("POST", "/Account/ExternalLogin", r =>
            {
                string root = $"{r.C.Request.Scheme}://{r.C.Request.Host}/Account/";
                string provider = r.Form?["provider"];
                var account = s.AccountByName(r.Form?["email"]);
                if (provider == null || !s_CrmClaims.ContainsKey(provider))
                    return Results.Redirect(root + "ExternalLoginFailure?reason=" + Uri.EscapeDataString("Unknown provider."));
                if (account == null || (string)account["Password"] != r.Form["password"] || !s.HasClaim(account, s_CrmClaims[provider]))
                    return Results.Redirect(root + "ExternalLoginFailure?reason=" + Uri.EscapeDataString($"Sign-in to {provider} failed."));
                var tokens = s.IssueTokens(account, r.Form["clientId"]);
                return Results.Redirect($"{root}ExternalLoginSuccess?accessToken={tokens["access_token"]}&refreshToken={tokens["refresh_token"]}&expires_in={tokens["expires_in"]}");
            }, false);
            Map("GET", "/Account/ExternalLoginSuccess", r => Json(new JsonObject
                { ["LoginStatus"] = 0, ["AccessToken"] = r.Q("accessToken"), ["RefreshToken"] = r.Q("refreshToken"), ["ExpiresIn"] = Int(r.Q("expires_in"), 0) }), false);
            Map("GET", "/Account/ExternalLoginFailure", r => Json(new JsonObject { ["LoginStatus"] = 1, ["Reason"] = r.Q("reason") }), false);

            // Portal pages opened from the login screen.
            Map("GET", "/user/forgot-password", r => Html("Forgot password", "<p>Ask your company administrator to reset the password of your account.</p>"), false);
            Map("GET", "/user/register", r => Html("Register",
                "<form method=\"post\"><input name=\"firstname\"><input name=\"lastname\"><input name=\"email\"><input name=\"password\" type=\"password\"><button>Register</button></form>"), false);
            Map("POST", "/user/register", r =>
            {
                string email = r.Form?["email"], password = r.Form?["password"];
                if (string.IsNullOrWhiteSpace(email) || s.AccountByName(email) != null)
                    return Html("Register", "<p>The e-mail is missing or already registered.</p>");
                if (password == null || password.Length < 6)
                    return Html("Register", "<p>The password must be at least 6 characters long.</p>");
                s.Accounts.Add(new JsonObject
                {
                    ["Id"] = s.NextId(), ["IdUser"] = Guid.NewGuid().ToString(), ["Firstname"] = (string)r.Form["firstname"], ["Lastname"] = (string)r.Form["lastname"],
                    ["Email"] = email.Trim(), ["Password"] = password, ["Company"] = s.Accounts[0]["Company"].DeepClone(), ["Roles"] = new JsonArray(), ["ClaimTypes"] = new JsonArray(),
                });
                return Html("Register", "<p>Your account is ready. Sign in from the app.</p>");
            }, false);
        }

        /// <summary>Applies a meeting PATCH: If-Match against the meeting's ETag, then the body's fields; answers the meeting.</summary>
        static IResult Patch(ServerState s, Req r, JsonObject meeting)
        {
            if (meeting == null)
                return Error(404, "Meeting not found.");
            string ifMatch = r.C.Request.Headers.IfMatch.ToString();
            // Takes If-Match only as "*" or the exact stored ETag string, unlike HTTP, where the
            // header may list several entity tags and a match with any of them passes.
            if (ifMatch != "" && ifMatch != "*" && ifMatch != (string)meeting["@odata.etag"])
                return Error(412, "The meeting was changed since it was read.");
            if (r.Body is not JsonObject changes)
                return Error(400, "The request body is required.");
            foreach (var change in changes.Where(x => x.Key is not ("Id" or "IdOwner" or "@odata.etag" or "LocalDbId" or "Synced" or "ClientId" or "Exports")))
                meeting[change.Key] = change.Value?.DeepClone();
            meeting["@odata.etag"] = s.NextEtag();
            return Json(Clone(meeting));
        }
    }
}
