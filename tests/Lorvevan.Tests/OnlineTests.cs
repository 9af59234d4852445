/*
 * Tests accounts, online rooms, table chat, player ratings, venue search and the update prompt
 * against a server started in process. Each test builds its own Server on a free port and stops it
 * in Dispose, because xUnit creates a new instance for every test. Sessions point the app at that
 * server through a saved preference, and a second player, where one is needed, is a RemotePlayer
 * driven by text commands. Both sides wait on state or on screen text before each next step, since
 * every change passes through the server.
 */
using System;
using System.Linq;
using LorvevanServer;
using Newtonsoft.Json.Linq;
using SelvoTec;
using Xunit;

namespace Lorvevan.Tests
{
    /// <summary>Accounts, online rooms, chat, ratings, venues and the update check, against the stand-in server started here.
    /// The second player, where there is one, is the player as its own process.</summary>
    public class OnlineTests : IDisposable
    {
        readonly Server server = new Server();
        /// <summary>
        /// Port 0 lets the operating system choose a free port, and server.Url then gives the
        /// address in use.
        /// </summary>
        public OnlineTests() { server.Start(0); }
        public void Dispose() => server.Stop();

        /// <summary>
        /// A fresh data folder unless one is passed, which lets a test restart the app on the same
        /// saved data.
        /// </summary>
        Session Start(string data = null) => new Session(data ?? Session.NewFolder(), new JObject { ["lorvevan-server"] = server.Url }).AtTitle();
        static ProfileService Profile(Session s) => s.App.GetComponent<ProfileService>();

        /// <summary>The sign-in the QuickLogin or profile panel offers; the stand-in approves the device.</summary>
        static void SignIn(Session s)
        {
            // The server approves the device, so SignedIn turns true without further input, within
            // 15 seconds.
            s.Do("click LANJUT DENGAN GOOGLE");
            s.Until(() => Profile(s).SignedIn, 15, "the sign-in");
        }
        static string Code(Session s) => (string)s.Game.State["code"];
        /// <summary>Sends a chat line, and again, as a person would, while the game is still busy with its last poll.</summary>
        static void Say(Session s, string text)
        {
            // The empty input is the chat field; tapping it focuses it before typing.
            s.Do("tap " + s.At("input \"\""), "type " + text, "click KIRIM");
            while (s.Screen.Contains("input \"" + text)) s.Do("wait 0.3", "click KIRIM");
        }

        [Fact]
        public void SignInSetsTheNicknameOnceChoosesAnAvatarIsKeptAndLogsOut()
        {
            var data = Session.NewFolder();
            using (var s = Start(data))
            {
                s.Do("click PENGATURAN", "click PROFIL PEMAIN");
                SignIn(s);
                s.UntilScreen("NICKNAME");
                s.Do("tap " + s.At("input \"\""), "type Budi_99", "click SIMPAN");
                s.UntilScreen("Nickname: Budi_99");
                // Once the nickname is saved its save button is gone, so it cannot be changed
                // again.
                Assert.DoesNotContain("SIMPAN", s.Screen);
                s.Do("click WEN");
                s.Until(() => Profile(s).Avatar == "WEN" && !Profile(s).Busy, 10, "the avatar");
                // Signed in, an empty room code is refused with its message.
                s.Do("wait 1", "click X", "click " + Lang.BTN_ONLINE, "click " + Lang.Get("MODE_HOUSE_BTN"), "click " + Lang.BTN_JOIN); // once the panel has redrawn
                // The error is looked for among all UI Text objects in the scene.
                Assert.Contains(UnityEngine.Object.FindObjectsByType<UnityEngine.UI.Text>(UnityEngine.FindObjectsSortMode.None), t => t.text == Lang.ERR_ROOM_EMPTY);
                // A refused join opens no game.
                Assert.Null(s.Game.State);
            }
            // The same data folder with an address where no server listens: the saved session must
            // survive a failed check.
            using (var s = new Session(data, new JObject { ["lorvevan-server"] = "http://127.0.0.1:9" }).AtTitle())
            {
                s.Player.Wait(2); // the server can't be reached: the saved session stays
                Assert.True(Profile(s).SignedIn);
            }
            using (var s = Start(data))
            {
                // Back on the working server, the nickname and avatar come back from the saved
                // session.
                s.Until(() => Profile(s).Nickname == "Budi_99", 10, "the saved session");
                Assert.Equal("WEN", Profile(s).Avatar);
                s.Do("click PENGATURAN", "click PROFIL PEMAIN", "click KELUAR AKUN");
                s.Until(() => !Profile(s).SignedIn, 10, "the logout");
                // Logging out removes the saved session from the preferences.
                Assert.Null(s.SavedPrefs()["lorvevan-session"]);
            }
        }

        [Fact]
        public void SignInFromOnlineCarriesOnWithTheRoomWhichARestartRemembers()
        {
            var data = Session.NewFolder();
            string code;
            using (var s = Start(data))
            {
                s.Do("click " + Lang.BTN_ONLINE, "click " + Lang.Get("MODE_HOUSE_BTN"), "click " + Lang.BTN_PRIVATE);
                // Signing in is asked for when the private room is chosen, and the flow then goes
                // on to create the room.
                SignIn(s);
                s.UntilScreen(Lang.LOBBY_TITLE);
                code = Code(s);
                Assert.Contains("text \"" + code + "\"", s.Screen);
                Assert.True((bool)s.Game.State["isOwner"]);
            }
            using (var s = Start(data))
            {
                s.Do("click " + Lang.BTN_ONLINE, "click " + Lang.Get("MODE_HOUSE_BTN"));
                // After the restart the code of the last room is already filled in.
                Assert.Contains("input \"" + code + "\"", s.Screen);
                s.Until(() => s.Game.PublicRooms != null, 10, "the public rooms");
                // The line saying there are no public rooms appears once, since the private room
                // is not listed.
                Assert.Single(s.Screen.Split('\n'), line => line.Contains(Lang.NO_PUBLIC)); // a private room is not listed
                s.Do("click " + Lang.BTN_JOIN);
                s.UntilScreen(Lang.LOBBY_TITLE);
                // Leaving the room takes back and then the leave button, and the game closes.
                s.Do("click " + Lang.BTN_BACK, "click " + Lang.BTN_LEAVE);
                s.Until(() => s.Game.State == null, 10, "the leave");
            }
        }

        [Fact]
        public void APublicRoomIsJoinedKickedRejoinedByCodeAndPlayedToItsResultThenRated()
        {
            using var a = Start();
            using var b = new RemotePlayer(server.Url);
            // The hard tempo is set before the room is made, so the room carries it.
            a.Do("click PENGATURAN", "click " + Lang.BTN_MODE, "click " + Lang.TEMPO_HARD, "click LANJUT");
            a.Do("click " + Lang.BTN_ONLINE, "click " + Lang.Get("MODE_HOUSE_BTN"), "click " + Lang.BTN_PUBLIC);
            SignIn(a);
            a.UntilScreen(Lang.LOBBY_TITLE);
            var code = Code(a);

            b.Do("key Escape"); b.Do("click " + Lang.BTN_ONLINE); b.Do("click " + Lang.Get("MODE_HOUSE_BTN"));
            // Until returns b's screen; the public room must be listed there, so the empty message
            // must be absent.
            Assert.DoesNotContain(Lang.NO_PUBLIC, b.Until("MENUNGGU"));
            b.Do("click GABUNG");
            b.Do("click LANJUT DENGAN GOOGLE");
            b.Until(Lang.LOBBY_WAIT, 30);
            // Two occupied seats: a and b, while the other seats stay open.
            a.Until(() => a.Game.State["seats"].Count(x => (bool)x["occupied"]) == 2, 10, "the second player");
            a.Do("click " + Lang.BTN_KICK);
            // Kicked, b is sent back to its menu.
            b.Until("\"" + Lang.BTN_START + "\"");

            b.Do("click " + Lang.BTN_ONLINE); b.Do("click " + Lang.Get("MODE_HOUSE_BTN"));
            // b's join field keeps the room it was kicked from, so rejoining needs no typing.
            Assert.Contains("input \"" + code + "\"", b.Screen());
            b.Do("click " + Lang.BTN_JOIN);
            b.Until(Lang.LOBBY_WAIT);
            a.Until(() => a.Game.State["seats"].Count(x => (bool)x["occupied"]) == 2, 10, "the player's return");
            b.Do("click PENGATURAN"); b.Do("click PROFIL PEMAIN"); b.Do("click WEN"); b.Do("wait 1"); b.Do("click X");
            // A change of avatar on b reaches a's seat list through the server.
            a.Until(() => a.Game.State["seats"].Any(x => (string)x["id"] != (string)a.Game.State["you"] && (string)x["avatar"] == "WEN"), 10, "the other player's portrait");
            a.Do("click " + Lang.BTN_START_MATCH);
            a.UntilScreen("\"MULAI MESIN\"");
            b.Until(Lang.Get("PREP_WAITING"));
            // The chat panel is opened, a reaction sent and the panel closed again.
            b.Do("click " + Lang.BTN_CHAT); b.Do("click WOW!"); b.Do("click " + Lang.BTN_CHAT);
            a.UntilScreen("text \"WOW!\""); // over the other player's seat
            a.Do("click MULAI MESIN");

            // Both play: each discards the first tile on its turn and passes every claim, until the hand ends.
            var until = DateTime.UtcNow.AddSeconds(240);
            // The loop polls both players until a's match reaches the between-hands phase, failing
            // after 240 seconds with a's screen.
            while ((string)a.Game.State["match"]?["phase"] != "between-hands")
            {
                Assert.True(DateTime.UtcNow < until, "the hand never ended\n" + a.Screen);
                var legal = a.Game.State["match"]?["currentRound"]?["legalActions"];
                // a acts only when the game is idle and waiting on no input, so no action is sent
                // twice during one poll.
                if (legal != null && !a.Game.InputPending && !a.Game.Busy)
                {
                    // a passes any claim, or else sends the last legal discard straight to the
                    // engine.
                    if ((bool)legal["canPassClaim"]) a.Run("click " + Lang.ACTION_PASS);
                    else if (legal["discardTileIds"].Any()) a.Game.Action(new JObject { ["type"] = "discard", ["tileId"] = legal["discardTileIds"].Last() });
                }
                var screen = b.Screen();
                // b reads its own screen: it passes when the pass button shows, or taps its first
                // tile and discards it when the discard hint shows.
                if (screen.Contains("button \"" + Lang.ACTION_PASS + "\"")) b.Do("click " + Lang.ACTION_PASS);
                else if (screen.Contains(Lang.HINT_DISCARD)) { b.Do("tap " + Session.Find(screen, "tile ")); b.Do("click BUANG!"); }
                a.Player.Wait(.2f);
            }
            // The rating button is on a's result screen, while b only waits for the result.
            a.UntilScreen("NILAI PEMAIN ★");
            b.Until(Lang.RESULT_WAIT);

            a.Do("click NILAI PEMAIN ★");
            var taps = Session.Buttons("☆", "Sportif"); // the first star, the second, a kudos: each tapped while the last is still sent
            foreach (var tap in new[] { taps[0], taps[1], taps.Last() }) tap.onClick.Invoke();
            a.Do("click SELESAI");
            // The rated player is the one seat that is neither a bot nor a itself.
            var them = (string)a.Game.State["seats"].First(x => !(bool)x["bot"] && (string)x["id"] != (string)a.Game.State["you"])["id"];
            a.Until(() => (int?)a.Game.State["playerStats"]?[them]?["ratingCount"] == 1, 10, "the rating");
            // Two stars from a single rating show as "2.0★ (1)".
            a.UntilScreen("2.0★ (1)"); // on the result, before the next hand
            a.Until(() => (int?)a.Game.State["playerStats"][them]["kudos"]?["sportif"] == 1, 10, "the kudos");
        }

        [Fact]
        public void TableChatCarriesTextAndReactionsAndMuteBlockAndReportWork()
        {
            using var a = Start();
            using var b = new RemotePlayer(server.Url);
            a.Do("click " + Lang.BTN_ONLINE, "click " + Lang.Get("MODE_HOUSE_BTN"), "click " + Lang.BTN_PRIVATE);
            SignIn(a);
            a.UntilScreen(Lang.LOBBY_TITLE);
            b.Do("key Escape"); b.Do("click " + Lang.BTN_ONLINE); b.Do("click " + Lang.Get("MODE_HOUSE_BTN"));
            // The code is typed in lower case, so the join must accept it in either case.
            b.Do("tap " + Session.Find(b.Screen(), "input ")); b.Do("type " + Code(a).ToLowerInvariant()); b.Do("click " + Lang.BTN_JOIN);
            b.Do("click LANJUT DENGAN GOOGLE");
            b.Until(Lang.LOBBY_WAIT, 30);

            a.Do("click " + Lang.BTN_CHAT);
            Say(a, "Halo semua");
            b.Do("click " + Lang.BTN_CHAT);
            b.Until("Halo semua");
            b.Do("click HEBAT!");
            a.UntilScreen("text \"HEBAT!\"");
            var name = (string)a.Game.State["seats"][1]["name"];
            // Reporting b for spam with the block box ticked both reports and blocks b.
            a.Do("click " + name, "click LAPORKAN", "click Spam", "click ☐ Blokir juga pemain ini", "click KIRIM LAPORAN");
            b.Do("tap " + Session.Find(b.Screen(), "input \"\"")); b.Do("type masih di sini"); b.Do("click KIRIM");
            b.Until("masih di sini");
            // Three seconds is given for b's line to reach a; it must not appear while b is
            // blocked.
            a.Player.Wait(3);
            Assert.DoesNotContain("masih di sini", a.Screen);
            // After unblocking, b's next line reaches a again.
            a.Do("click " + name, "click BUKA BLOKIR");
            b.Do("tap " + Session.Find(b.Screen(), "input \"\"")); b.Do("type sudah dibuka"); b.Do("click KIRIM");
            a.UntilScreen("sudah dibuka");
            a.Do("click " + name);
            // The seat menu offers blocking once more, proof the block was lifted.
            Assert.Contains("button \"BLOKIR\"", a.Screen);
            a.Do("click BATAL");
            // Muting hides the reaction shown earlier over b's seat.
            a.Do("click DIAM");
            Assert.DoesNotContain("text \"HEBAT!\"", a.Screen);
        }

        [Fact]
        public void VenueSearchAfterAMatchListsVenuesOfTheCity()
        {
            using var s = Start();
            // Hand 4 of a match, so the win after HU ends the match, and the venue search is
            // offered on its result.
            s.Game.RestoreForQA(GameTests.Table(4, "p0", GameTests.Winning));
            s.Until(() => s.Game.State?["match"] is JObject && !s.Game.Busy, 10, "the restored table");
            s.Do("click HU");
            s.UntilScreen("CARI TEMPAT");
            s.Do("click CARI TEMPAT");
            s.Do("tap " + s.At("input \"\""), "type tangerang", "click CARI");
            s.UntilScreen(" tempat ditemukan.");
            Assert.Contains("Tangerang", s.Screen);
            // Each listed venue shows a distance in km.
            Assert.Contains(" km · ", s.Screen);
        }

        [Fact]
        public void AHigherServerVersionPromptsAnUpdateThatCanBeSkipped()
        {
            // The server reports a higher version than the app's, so the update prompt appears at
            // the start.
            server.Version = "9.9.9";
            using var s = Start();
            s.UntilScreen(Lang.Get("UPDATE_AVAILABLE", "9.9.9"));
            // The skip button has no text and is found by its object name.
            s.Do("tap " + s.At("button \"\" [BtnSkip]"));
            Assert.DoesNotContain("9.9.9", s.Screen);
        }
    }
}
