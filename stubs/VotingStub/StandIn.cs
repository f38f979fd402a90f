// Stand-in for the outside voting systems' servers: not the real services.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace VotingStub
{
    /// <summary>
    /// Serves eSesja, Wza24, Rada24, the quiz app and Councillo on one address, as ../shared/CONTRACT.md
    /// says, from the sessions of data.json; every accepted vote is recorded and listed by GET /votes.
    /// </summary>
    public static class StandIn
    {
        public static WebApplication build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (builder.Configuration["urls"] == null)
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();

            string md5Start = Environment.GetEnvironmentVariable("RADA24_MD5_START") ?? string.Empty;
            var sessions = JsonSerializer.Deserialize<List<StubSession>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            var votes = new List<object>();

            StubSession find(string id, string code) => sessions.FirstOrDefault(s => s.id == id && s.code == code);

            void record(string system, StubSession session, int uid, string vote, string gid)
            {
                var entry = new { system, session = session.id, uid, vote, gid };
                lock (votes)
                    votes.Add(entry);
                Console.WriteLine("vote " + JsonSerializer.Serialize(entry));
            }

            app.MapGet("/votes", () => { lock (votes) return Results.Json(votes.ToList()); });

            app.MapGet("/esesja/rid", (HttpRequest req) =>
            {
                var session = find(req.Query["id"], req.Query["kod"]);
                if (session == null)
                    return "error";
                session.rid = Guid.NewGuid().ToString("N");
                return session.rid;
            });
            app.MapGet("/esesja/users", (HttpRequest req) =>
            {
                var session = find(req.Query["id"], req.Query["kod"]);
                if (session == null)
                    return Results.Text("error");
                return Results.Json(new { list = session.users.Select(u => new { u.micid, u.uid, u.user }) });
            });
            app.MapPost("/esesja/vote", async (HttpRequest req) =>
            {
                var form = await req.ReadFormAsync();
                var session = find(form["id"], form["kod"]);
                string typ = form["typ"], gid = form["gid"];
                var user = session?.users.FirstOrDefault(u => u.uid.ToString() == form["uid"]);
                if (user == null || (typ != "7" && gid == null))
                    return "error";
                record("esesja", session, user.uid, typ, gid);
                return "ok";
            });

            app.MapGet("/wza24/checkaid", (HttpRequest req) =>
                Results.Json(new { result = find(req.Query["aid"], req.Query["code"]) == null ? "error" : "ok" }));
            app.MapPost("/wza24/vote", async (HttpRequest req) =>
            {
                var form = await req.ReadFormAsync();
                var session = find(form["aid"], form["code"]);
                var user = session?.users.FirstOrDefault(u => u.micid.ToString() == form["pid"]);
                if (user == null)
                    return Results.Json(new { result = "error" });
                record("wza24", session, user.uid, form["button"], null);
                return Results.Json(new { result = "ok" });
            });

            app.MapGet("/rada24/users", (HttpRequest req) =>
            {
                var session = find(req.Query["id"], req.Query["kod"]);
                if (session == null)
                    return Results.Text("error");
                return Results.Json(new { list = session.users });
            });
            app.MapPost("/rada24/vote", async (HttpRequest req) =>
            {
                var form = await req.ReadFormAsync();
                var session = sessions.FirstOrDefault(s => s.users.Any(u => u.uid.ToString() == form["uid"]));
                var user = session?.users.First(u => u.uid.ToString() == form["uid"]);
                string vote = user == null ? null : Enumerable.Range(0, 10).Select(v => v.ToString()).FirstOrDefault(v =>
                    Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(md5Start + user.uid + user.token + v + form["number"]))) == form["md5"]);
                if (vote == null)
                    return "error";
                record("rada24", session, user.uid, vote, null);
                return "ok";
            });

            app.MapPost("/quiz/auth", (JsonElement login) =>
            {
                var session = find(login.GetProperty("Login").GetString(), login.GetProperty("Password").GetString());
                if (session == null)
                    return Results.Unauthorized();
                session.token = Guid.NewGuid().ToString("N");
                return Results.Json(new { token = session.token });
            });

            app.MapPost("/councillo/login", (JsonElement login) =>
            {
                var session = find(login.GetProperty("login").GetString(), login.GetProperty("token").GetString());
                if (session == null)
                    return Results.Json(new { statusCode = 401, isSuccess = false, isError = true, alert = new { title = "Logowanie", message = "Bledny login lub token" } }, statusCode: 401);
                session.token = Guid.NewGuid().ToString("N");
                var users = session.users.Select(u => new { id = u.uid, name = u.user, assignDeviceCode = u.micid });
                return Results.Json(new { statusCode = 200, isSuccess = true, isError = false, data = new { aid = int.Parse(session.id), session.token, users } });
            });
            app.MapPost("/councillo/vote", (HttpRequest req, JsonElement body) =>
            {
                string bearer = req.Headers.Authorization.ToString().Replace("Bearer ", string.Empty);
                var session = sessions.FirstOrDefault(s => s.token != null && s.token == bearer);
                try
                {
                    byte[] data = Convert.FromBase64String(body.GetProperty("encryptedData").GetString());
                    using var aes = Aes.Create();
                    aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(bearer));
                    var vote = JsonSerializer.Deserialize<JsonElement>(aes.DecryptCbc(data[16..], data[..16]));
                    var user = session?.users.FirstOrDefault(u => u.uid == vote.GetProperty("uid").GetInt32());
                    if (user != null)
                    {
                        JsonElement gid = vote.GetProperty("gid");
                        record("councillo", session, user.uid, vote.GetProperty("id").GetInt32().ToString(), gid.ValueKind == JsonValueKind.Null ? null : gid.GetInt32().ToString());
                        return Results.Json(new { statusCode = 200, isSuccess = true });
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("councillo vote not read: " + ex.Message);
                }
                return Results.Json(new { statusCode = 400, isSuccess = false }, statusCode: 400);
            });

            return app;
        }
    }
}
