// Stand-in for the marketplace's REST API (JSON) that XLWszystkoPL (001_FenlaVexClient) calls, under the
// prefix /wszystkopl (see Program.cs for the data folder's layout). Access tokens go as "Bearer" tokens;
// they are issued at random and checked on every call but /status, /token, /token/refresh and a
// category's parameters. Errors answer 400 (401 for a refused token, 404 for an unknown offer) with
// {"code", "message"}.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

static class Marketplace
{
    static readonly object state = new();

    public static void MapMarketplace(this WebApplication app, DataFolder data, string prefix)
    {
        var api = app.MapGroup(prefix);
        IResult Error(string code, string message, int status = 400) => Results.Json(new { code, message }, statusCode: status);
        string Random() => RandomNumberGenerator.GetHexString(32, true);
        string Offer(int id) => data.Path("wszystkopl", "offers", id + ".json");
        IResult Served(string path, string empty) => Results.Text(File.Exists(path) ? File.ReadAllText(path) : empty, "application/json");

        // The sessions: one file each, found by one of their tokens.
        IEnumerable<JsonObject> Sessions() => Directory.GetFiles(Path.GetDirectoryName(data.Path("wszystkopl", "sessions", "x"))!)
            .Select(f => JsonNode.Parse(File.ReadAllText(f))!.AsObject());
        JsonObject? Session(string field, string? token) => token is { Length: > 0 } ? Sessions().FirstOrDefault(s => (string?)s[field] == token) : null;
        void Save(JsonObject session) => File.WriteAllText(data.Path("wszystkopl", "sessions", session["id"] + ".json"), session.ToJsonString());
        IResult Issue(JsonObject session)
        {
            session["accessToken"] = Random();
            Save(session);
            return Results.Json(new { accessToken = (string?)session["accessToken"], refreshToken = (string?)session["refreshToken"], expiresIn = 3600, RefreshExpiresIn = 86400, tokenType = "Bearer" });
        }
        // The session of the call's bearer token, its last access noted; null when refused.
        JsonObject? Caller(HttpContext http)
        {
            var header = http.Request.Headers.Authorization.ToString();
            var session = header.StartsWith("Bearer ") ? Session("accessToken", header[7..]) : null;
            if (session != null) { session["lastAccess"] = DateTime.Now; Save(session); }
            return session;
        }
        IResult Unauthorized() => Error("unauthorized", "Nieprawidłowy lub wygasły token dostępu.", 401);
        JsonObject? OwnOffer(JsonObject session, int id) => File.Exists(Offer(id))
            && JsonNode.Parse(File.ReadAllText(Offer(id)))!.AsObject() is var offer && (string?)offer["owner"] == (string?)session["username"] ? offer : null;
        IResult Saved(JsonObject offer)
        {
            File.WriteAllText(Offer((int)offer["id"]!), offer.ToJsonString());
            return Results.Json(new { id = offer["id"]!.ToString(), status = (string?)offer["status"], offerLink = prefix + "/offers/" + offer["id"] });
        }

        api.MapGet("/status", () => Results.Json(new { code = "ok", message = "Serwer wszystko.pl działa." }));

        // A device code: devices/<deviceCode>, line 1 the seconds it is valid from the file's writing,
        // line 2 the account owner who confirmed it. Confirmed, it gives a new session once.
        api.MapPost("/token", (JsonObject body, HttpContext http) =>
        {
            var file = data.Path("wszystkopl", "devices", Path.GetFileName((string?)body["deviceCode"] ?? "-"));
            if (!File.Exists(file)) return Error("invalid_grant", "Nieznany kod urządzenia.");
            var lines = File.ReadAllLines(file);
            if (File.GetLastWriteTime(file).AddSeconds(int.Parse(lines[0])) < DateTime.Now)
                return Error("expired_token", "Kod urządzenia wygasł, zanim właściciel konta go potwierdził.");
            if (lines.Length < 2 || lines[1].Length == 0)
                return Error("authorization_pending", "Właściciel konta nie potwierdził jeszcze urządzenia.");
            File.Delete(file);
            return Issue(new JsonObject
            {
                ["id"] = Random(), ["username"] = lines[1], ["ipAddress"] = http.Connection.RemoteIpAddress?.ToString(),
                ["start"] = DateTime.Now, ["lastAccess"] = DateTime.Now, ["refreshToken"] = Random(),
            });
        });

        api.MapPost("/token/refresh", (JsonObject body) =>
            Session("refreshToken", (string?)body["refreshToken"]) is { } session ? Issue(session) : Error("invalid_grant", "Nieznany token odświeżania."));

        api.MapGet("/sessions", (HttpContext http) => Caller(http) is not { } session ? Unauthorized() : Results.Json(
            Sessions().Where(s => (string?)s["username"] == (string?)session["username"])
                .Select(s => new { id = (string?)s["id"], username = (string?)s["username"], ipAddress = (string?)s["ipAddress"], start = (DateTime)s["start"]!, lastAccess = (DateTime)s["lastAccess"]! })));

        api.MapDelete("/session", (HttpContext http) =>
        {
            if (Caller(http) is not { } session) return Unauthorized();
            File.Delete(data.Path("wszystkopl", "sessions", session["id"] + ".json"));
            return Results.Json(new { code = "ok", message = "Sesja zakończona." });
        });

        // Offers: offers/<id>.json, the offer as sent with its id, status and owner.
        api.MapPost("/offers", (JsonObject offer, HttpContext http) =>
        {
            if (Caller(http) is not { } session) return Unauthorized();
            if (string.IsNullOrWhiteSpace((string?)offer["title"])) return Error("validation", "Oferta musi mieć tytuł.");
            lock (state)
            {
                var dir = Path.GetDirectoryName(Offer(0))!;
                offer["id"] = Directory.GetFiles(dir, "*.json").Select(f => int.Parse(Path.GetFileNameWithoutExtension(f))).DefaultIfEmpty(0).Max() + 1;
                offer["owner"] = (string?)session["username"];
                offer["status"] = (bool?)offer["isDraft"] == true ? "draft" : "active";
                return Saved(offer);
            }
        });

        api.MapPut("/offers/{id:int}", (int id, JsonObject offer, HttpContext http) =>
        {
            if (Caller(http) is not { } session) return Unauthorized();
            if (OwnOffer(session, id) == null) return Error("not_found", $"Nie ma oferty o id={id}.", 404);
            offer["id"] = id;
            offer["owner"] = (string?)session["username"];
            offer["status"] = (bool?)offer["isDraft"] == true ? "draft" : "active";
            return Saved(offer);
        });

        // The price and the stock of the listed offers; the only change mode is "set".
        api.MapPatch("/offers", (JsonObject update, HttpContext http) =>
        {
            if (Caller(http) is not { } session) return Unauthorized();
            var offers = update["id"]!.AsArray().Select(i => OwnOffer(session, (int)i!)).ToList();
            if (offers.Any(o => o == null)) return Error("not_found", "Nie ma jednej z ofert.", 404);
            var changes = new[] { ("price", "price"), ("quantity", "stockQuantity") }.Where(c => update[c.Item1] is JsonObject).ToList();
            if (changes.Any(c => (string?)update[c.Item1]!["change"] != "set")) return Error("validation", "Nieznany rodzaj zmiany.");
            foreach (var offer in offers)
            {
                foreach (var (change, field) in changes)
                    offer![field] = update[change]!["value"]!.DeepClone();
                Saved(offer!);
            }
            return Results.Json(new { code = "ok", message = $"Zmieniono oferty: {offers.Count}." });
        });

        api.MapGet("/offers/statuses", (string id, HttpContext http) => Caller(http) is not { } session ? Unauthorized() : Results.Json(
            id.Split(',').Select(i => int.TryParse(i, out var n) ? OwnOffer(session, n) : null).Where(o => o != null)
                .Select(o => new { id = (int)o!["id"]!, status = (string?)o["status"] })));

        api.MapDelete("/offers/{id:int}", (int id, HttpContext http) =>
        {
            if (Caller(http) is not { } session) return Unauthorized();
            if (OwnOffer(session, id) == null) return Error("not_found", $"Nie ma oferty o id={id}.", 404);
            File.Delete(Offer(id));
            return Results.Json(new { code = "ok", message = $"Oferta {id} usunięta." });
        });

        // What an offer is described with, from files: parameters.json, categories/<page>.json,
        // categoryparameters/<categoryId>.json.
        api.MapGet("/parameters", (HttpContext http) => Caller(http) == null ? Unauthorized() : Served(data.Path("wszystkopl", "parameters.json"), "{}"));

        api.MapGet("/categories", (int page, HttpContext http) => Caller(http) == null ? Unauthorized() : Served(data.Path("wszystkopl", "categories", page + ".json"), "[]"));

        api.MapGet("/categories/{id:int}/parameters", (int id) => data.Path("wszystkopl", "categoryparameters", id + ".json") is var path && File.Exists(path)
            ? Results.Text(File.ReadAllText(path), "application/json") : Error("not_found", $"Nie ma kategorii o id={id}.", 404));
    }
}
