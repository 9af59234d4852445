using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using LorvevanServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lorvevan.Tests
{
    /// <summary>The stand-in LORVEVAN server (stubs/Server), over HTTP: the rules the game's online calls rest on.</summary>
    public class ServerTests : IDisposable
    {
        readonly Server server = new Server();
        readonly HttpClient http = new HttpClient();
        public ServerTests() { server.Start(0); }
        public void Dispose() { server.Stop(); http.Dispose(); }

        (int status, JObject body) Post(string path, string session, object body)
        {
            var r = new HttpRequestMessage(HttpMethod.Post, server.Url + path) { Content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json") };
            if (session != null) r.Headers.Add("X-Lorvevan-Session", session);
            using var answer = http.Send(r);
            return ((int)answer.StatusCode, JObject.Parse(answer.Content.ReadAsStringAsync().Result));
        }
        JObject Get(string path) => JObject.Parse(http.Send(new HttpRequestMessage(HttpMethod.Get, server.Url + path)).Content.ReadAsStringAsync().Result);
        JObject Game(string session, object body) => Post("/api/game", session, body).body;
        JObject Net(string session, object body) => Post("/net.php", session, body).body;
        string Create(string owner) => (string)Game(owner, new { op = "create", name = owner, mode = "online", ruleMode = "house", difficulty = "beginner", stack = "highest", minFan = 3, @public = true })["code"];

        [Fact]
        public void JoinTakesAFreeSeatAndAnUnknownOrFullRoomIsAnError()
        {
            string code = Create("ani");
            var budi = Game("budi", new { op = "join", name = "Budi", code = code.ToLowerInvariant() });
            Assert.Equal("p1", (string)budi["you"]);
            Assert.True(budi["serverTime"] != null && budi["match"].Type == JTokenType.Null);
            Assert.Equal("p1", (string)Game("budi", new { op = "join", name = "Budi", code })["you"]);
            Assert.NotNull(Game("x", new { op = "join", name = "X", code = "NOPE9" })["error"]);
            var room = Get("/api/rooms")["rooms"].Single(r => (string)r["code"] == code);
            Assert.Equal(2, (int)room["humans"]); Assert.Equal(2, (int)room["open"]); Assert.Equal("ani", (string)room["owner"]);
            Game("cici", new { op = "join", name = "Cici", code }); Game("dodi", new { op = "join", name = "Dodi", code });
            Assert.NotNull(Game("eka", new { op = "join", name = "Eka", code })["error"]);
        }

        [Fact]
        public void OnlyTheOwnerKicksAndStartsAndKicksOnlyInTheLobby()
        {
            string code = Create("ani");
            Game("budi", new { op = "join", name = "Budi", code }); Game("cici", new { op = "join", name = "Cici", code });
            Assert.NotNull(Game("budi", new { op = "kick", code, seatId = "p2" })["error"]);
            Assert.NotNull(Game("budi", new { op = "start", code })["error"]);
            var kicked = Game("ani", new { op = "kick", code, seatId = "p1" });
            Assert.False((bool)kicked["seats"][1]["occupied"]);
            Assert.True((bool)Game("budi", new { op = "state", code })["left"]);
            var started = Game("ani", new { op = "start", code });
            Assert.Equal("ready", (string)started["preparation"]["phase"]);
            Assert.True((bool)started["seats"][1]["bot"]);
            Assert.NotNull(Game("ani", new { op = "kick", code, seatId = "p2" })["error"]);
            Assert.NotNull(Game("cici", new { op = "leave", code })["error"]);
        }

        [Fact]
        public void ARepeatedRequestIdIsNotAppliedTwiceAndAStaleVersionIsRefused()
        {
            string code = Create("ani");
            int version = (int)Game("ani", new { op = "state", code })["version"];
            var change = new { op = "update-config", code, version, requestId = "r1", ruleMode = "chicken", difficulty = "beginner", stack = "highest", minFan = 3 };
            Assert.Equal(version + 1, (int)Game("ani", change)["version"]);
            var again = Post("/api/game", "ani", change);
            Assert.Equal(200, again.status);
            Assert.Equal(version + 1, (int)again.body["version"]);
            Assert.Equal(409, Post("/api/game", "ani", new { op = "start", code, version, requestId = "r2" }).status);
        }

        [Fact]
        public void ABlockedPlayersMessagesDoNotReachTheBlocker()
        {
            string code = Create("ani");
            Game("budi", new { op = "join", name = "Budi", code });
            Net("budi", new { op = "chat-send", code, text = "halo", kind = "text", after = 0 });
            var chat = Net("ani", new { op = "chat-poll", code, after = 0 })["events"].Single();
            Assert.Equal("chat", (string)chat["type"]); Assert.Equal("p1", (string)chat["seat"]); Assert.Equal("Budi", (string)chat["name"]); Assert.Equal("halo", (string)chat["body"]);
            long cursor = (long)chat["id"];
            var state = Net("ani", new { op = "chat-block", code, target = "p1", after = cursor })["events"].Single();
            Assert.Equal("social-state", (string)state["type"]); Assert.Equal("p1", (string)state["blocked"]["players"].Single());
            Assert.Empty(Net("budi", new { op = "chat-poll", code, after = cursor })["events"]);
            Net("budi", new { op = "chat-send", code, text = "wow", kind = "reaction", after = 0 });
            Assert.Empty(Net("ani", new { op = "chat-poll", code, after = (long)state["id"] })["events"]);
            Assert.Equal("wow", (string)Net("budi", new { op = "chat-poll", code, after = cursor })["events"].Last()["body"]);
            Assert.NotNull(Net("budi", new { op = "chat-send", code, text = " ", kind = "text", after = 0 })["error"]);
        }

        [Fact]
        public void DeviceSignInGivesATokenAndTheNicknameChangesOnce()
        {
            var start = Post("/api/account", null, new { op = "lorvevan-start" }).body;
            var url = new Uri((string)start["verificationUrl"] + "&register=1");
            Assert.Equal("https://account.mahjong.example/public/mahjong-login.html", url.GetLeftPart(UriPartial.Path));
            var device = new { op = "lorvevan-poll", deviceId = (string)start["deviceId"], deviceSecret = (string)start["deviceSecret"] };
            Assert.True((bool)Post("/api/account", null, device).body["pending"]);
            var signedIn = Post("/api/account", null, device).body;
            string token = (string)signedIn["token"];
            Assert.False((bool)signedIn["profile"]["nicknameChanged"]);
            var nick = Post("/api/account", token, new { op = "profile", nickname = "Naga_1" }).body["profile"];
            Assert.Equal("Naga_1", (string)nick["nickname"]); Assert.True((bool)nick["nicknameChanged"]);
            Assert.Equal(400, Post("/api/account", token, new { op = "profile", nickname = "Naga_2" }).status);
            Assert.Equal(401, Post("/api/account", "unknown", new { op = "profile" }).status);
        }

        [Fact]
        public void VenuesAreFoundByCityOrWithin50KmOfALocation()
        {
            var bandung = Post("/api/venues", null, new { city = " bandung " }).body["venues"];
            Assert.NotEmpty(bandung);
            Assert.All(bandung, v => { Assert.Equal("Bandung", (string)v["city"]); Assert.Equal(0, (double)v["distanceKm"]); });
            var nearJakarta = Post("/api/venues", null, new { lat = -6.2088, lng = 106.8456 }).body["venues"];
            Assert.Contains(nearJakarta, v => (string)v["city"] == "Tangerang");
            Assert.DoesNotContain(nearJakarta, v => (string)v["city"] == "Bandung");
            Assert.All(nearJakarta, v => Assert.InRange((double)v["distanceKm"], 0, 50));
            Assert.Equal(nearJakarta.Select(v => (double)v["distanceKm"]).OrderBy(d => d), nearJakarta.Select(v => (double)v["distanceKm"]));
            Assert.Equal(nearJakarta.ToString(), Post("/api/venues", null, new { latitude = -6.2088, longitude = 106.8456 }).body["venues"].ToString());
        }
    }
}
