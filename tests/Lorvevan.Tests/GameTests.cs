/*
 * Drives whole games against the bots through the running app and checks what its screen and the
 * engine's state show. Most tests restore a hand-built snapshot from Table through Restored, so
 * each starts at a known moment such as a claim or a winning hand; one starts from the menu
 * instead. Each test then clicks or drags as a person would, waits with Until or UntilScreen, and
 * reads back Round or the rendered screen text. The last two tests run the player as its own
 * process with a launch flag and check its output.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SelvoTec;
using Xunit;

namespace Lorvevan.Tests
{
    /// <summary>Playing against the AI, through the player and GameService as the app joins them.</summary>
    public class GameTests
    {
        /// <summary>A table in the engine's own snapshot format: p0 (you) is East; the bots wait two minutes.</summary>
        internal static string Table(int hand, string active, string[] mine, string claim = null, string mode = "house", bool drawn = true)
        {
            // Both the hand's deadline and the next bot move are set two minutes ahead, so no
            // timer or bot acts while a test works on the restored table.
            long later = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 120000;
            // The stage is "discard" when p0 has already drawn, which is why Winning holds 14
            // tiles, and "draw" otherwise, where a 13-tile hand is whole.
            var round = new JObject
            {
                ["breakStack"] = 12, ["head"] = 53, ["tail"] = 0, ["active"] = active, ["stage"] = drawn ? "discard" : "draw",
                ["players"] = new JObject { ["p0"] = new JObject { ["hand"] = new JArray(mine) } },
            };
            // An open claim window names the active seat as the discarder, so the claimed tile
            // comes from the player who just moved.
            if (claim != null) round["claimWindow"] = new JObject { ["kind"] = "discard", ["tileId"] = claim, ["from"] = active };
            if (mode == "joker") round["indicator"] = "W"; // the joker is N, which no hand here holds
            // Only p0 is a human seat; the other three are bots, and the winds run E, S, W, N in
            // seat order.
            var seats = new JArray(new[] { ("p0", "Anda", "E"), ("p1", "PAN", "S"), ("p2", "WEN", "W"), ("p3", "YUNG", "N") }
                .Select(s => new JObject { ["id"] = s.Item1, ["name"] = s.Item2, ["bot"] = s.Item1 != "p0", ["wind"] = s.Item3 }));
            // The table is returned as a JSON string because RestoreForQA takes the snapshot as
            // text.
            return new JObject
            {
                ["phase"] = "playing", ["handNumber"] = hand, ["due"] = later, ["nextBot"] = later, ["seats"] = seats,
                ["config"] = new JObject { ["ruleMode"] = mode, ["minFan"] = 3 }, ["round"] = round,
            }.ToString();
        }
        /// <summary>
        /// Fourteen tiles: a run of 1m to 9m, three C and a pair of E, a finished hand that the
        /// result screen scores with a PONG on C and Half Flush.
        /// </summary>
        internal static readonly string[] Winning = { "1m:0", "2m:0", "3m:0", "4m:0", "5m:0", "6m:0", "7m:0", "8m:0", "9m:0", "C:0", "C:1", "C:2", "E:0", "E:1" };
        // YUNG, just before you, discards 5m: HU, KONG, PONG and CHOW are all yours to take.
        static readonly string[] WaitsOnFiveMan = { "1m:0", "2m:0", "3m:0", "4m:0", "5m:0", "5m:1", "5m:2", "6m:0", "9m:0", "9m:1", "9m:2", "C:0", "C:1" };

        /// <summary>
        /// Every restored test goes through here: it waits up to 10 seconds until the engine has a
        /// match and is idle.
        /// </summary>
        static Session Restored(string table)
        {
            var s = new Session().AtTitle();
            s.Game.RestoreForQA(table);
            s.Until(() => s.Game.State?["match"] is JObject && !s.Game.Busy, 10, "the restored table");
            // One frame is drawn so that Screen already shows the restored table when the caller
            // first reads it.
            s.Player.Frame();
            return s;
        }
        /// <summary>
        /// Null when there is no match yet, so the Until conditions below can poll it before the
        /// game starts.
        /// </summary>
        static JToken Round(Session s) => s.Game.State?["match"]?["currentRound"];

        [Fact]
        public void FromTheMenuTheMachineRollsDealsAndYouDiscard()
        {
            // The saved minimum of 5 replaces the default, which the table later shows as "0/5".
            using var s = new Session(null, new JObject { ["lorvevan-min-fan"] = 5 }).AtTitle();
            s.Do("click " + Lang.BTN_START, "click " + Lang.Get("MODE_HOUSE_BTN"));
            s.UntilScreen("\"MULAI MESIN\"");
            // back to the menu while the engine works on a tick: the table stays closed
            s.Until(() => s.Game.Busy, 5, "a tick");
            // The back button is invoked directly rather than clicked, so it happens while Busy is
            // still true and the tick is in flight.
            Session.Buttons(Lang.BTN_BACK)[0].onClick.Invoke();
            s.Do("wait 2");
            // A tick that finishes after the menu was left must not bring the table back.
            Assert.Null(s.Game.State);
            s.Do("click " + Lang.BTN_START, "click " + Lang.Get("MODE_HOUSE_BTN"));
            s.UntilScreen("\"MULAI MESIN\"");
            Assert.Contains("TIMUR · TUNG", s.Screen);
            Assert.Contains("0/5 · TOTAL 0", s.Screen);
            s.Do("click MULAI MESIN");
            s.UntilScreen("DADU PERTAMA", 6);
            foreach (var label in new[] { "DINDING · 144 TILE", "KEPALA", "BUNTUT" }) Assert.Contains(label, s.Screen);
            // The first thing offered may be a claim on a bot's discard rather than a discard of
            // your own, so either is accepted here.
            s.Until(() => Round(s)?["legalActions"]["discardTileIds"].Any() == true || (bool?)Round(s)?["legalActions"]["canPassClaim"] == true, 40, "your turn");
            if ((bool)Round(s)["legalActions"]["canPassClaim"]) s.Do("click " + Lang.ACTION_PASS);
            s.Until(() => Round(s)["legalActions"]["discardTileIds"].Any(), 40, "your discard");
            s.Player.Wait(.5f);
            var tile = (string)Round(s)["legalActions"]["discardTileIds"][0];
            var at = s.At("tile " + tile).Split(' ');
            // At is read as "x y", and the drop point is fixed screen coordinates.
            s.Do($"drag {at[0]} {at[1]} 960 500"); // onto the table's middle, where the discards lie
            s.Until(() => !Round(s)["ownHand"].Any(t => (string)t["id"] == tile), 20, "the discard");
            // it lies with the discards, or in the meld of a bot that claimed it
            Assert.Contains(tile, Round(s)["discardPile"].Concat(((JObject)Round(s)["melds"]).Properties().SelectMany(p => p.Value.SelectMany(m => m["tiles"]))).Select(t => (string)t["id"]));
            s.NoErrors();
        }

        [Fact]
        public void ClaimsAreOfferedAndTakenOrPassed()
        {
            // Each case restores a fresh copy of the same table, because taking or passing the
            // claim changes it.
            using (var s = Restored(Table(1, "p3", WaitsOnFiveMan, "5m:3")))
            {
                foreach (var label in new[] { "HU", "KONG", "PONG", "CHOW", Lang.ACTION_PASS }) Assert.Contains("button \"" + label + "\"", s.Screen);
                s.Do("click PONG");
                // PONG uses two of the three 5m in hand plus the claimed 5m:3, which leaves 13 - 2
                // = 11 tiles and makes p0 the active player, who must now discard.
                s.Until(() => Round(s)["melds"]["p0"].Count() == 1, 10, "the PONG");
                Assert.Equal("pung", (string)Round(s)["melds"]["p0"][0]["kind"]);
                Assert.Equal("p0", (string)Round(s)["activePlayerId"]);
                Assert.Equal(11, Round(s)["ownHand"].Count());
                Assert.Null(Round(s)["claimWindow"] as JObject);
            }
            using (var s = Restored(Table(1, "p3", WaitsOnFiveMan, "5m:3")))
            {
                s.Do("click " + Lang.ACTION_PASS);
                // Passing closes the window with no meld, and the claimed tile stays in the
                // discard pile.
                s.Until(() => !(Round(s)["claimWindow"] is JObject), 10, "the window to close");
                Assert.Empty(Round(s)["melds"]["p0"]);
                Assert.Contains(Round(s)["discardPile"], t => (string)t["id"] == "5m:3");
            }
            using (var s = Restored(Table(1, "p3", WaitsOnFiveMan, "5m:3")))
            {
                s.Do("click HU");
                // Winning on another's discard shows the claim result, and the 5m and C tiles with
                // no other suit score Half Flush.
                s.UntilScreen(Lang.RESULT_CLAIM);
                Assert.Equal("discard", (string)Round(s)["winResult"]["winMethod"]);
                Assert.Contains("Half Flush +3", s.Screen);
            }
        }

        [Fact]
        public void SelfDrawHuShowsTheResultThenTheNextHandStarts()
        {
            using var s = Restored(Table(1, "p0", Winning));
            Assert.Contains(Lang.HINT_HU_OK, s.Screen);
            s.Do("click HU");
            // p0 is active with a finished 14-tile hand, so HU is a self-drawn win and the result
            // is of that kind.
            s.UntilScreen(Lang.RESULT_CHEMO);
            Assert.Contains("Che Mo +2", s.Screen);
            Assert.Contains("PONG Naga +2", s.Screen);
            var points = (int)Round(s)["winResult"]["settlement"]["totalFan"];
            // The match score for p0 equals the hand's total fan, so no other hand has counted
            // toward it.
            Assert.Equal(points, (int)s.Game.State["match"]["scores"]["p0"]);
            s.Do("click " + Lang.BTN_NEXT);
            // Next moves to hand 2, which again waits at the start button for the dice.
            s.UntilScreen(Lang.Get("HAND_FMT", 2));
            Assert.Contains("\"MULAI MESIN\"", s.Screen);
            s.NoErrors();
        }

        [Fact]
        public void TheFourthHandCompletesTheMatchAndLeadsBackToTheMenu()
        {
            // Restoring hand 4 makes this win the last hand of the match.
            using var s = Restored(Table(4, "p0", Winning));
            s.Do("click HU");
            s.UntilScreen(Lang.Get("RESULT_WINNER", "Anda"));
            Assert.Equal("match-complete", (string)s.Game.State["match"]["phase"]);
            s.Do("click " + Lang.BTN_END_MATCH);
            s.UntilScreen("\"" + Lang.BTN_START + "\"");
            // Ending the match closes the game, so State is null back at the menu.
            Assert.Null(s.Game.State);
        }

        [Fact]
        public void GuideAndPointsTabShowTheEnginesAdviceHintAndProgress()
        {
            // Joker mode with indicator W makes N the joker, which this hand does not hold, so the
            // scoring is the same as in house mode.
            using var s = Restored(Table(1, "p0", Winning, mode: "joker"));
            s.Do("click " + Lang.BTN_GUIDE);
            s.UntilScreen("POIN BABAK: ");
            Assert.Contains("poin dasar", s.Screen);
            Assert.Contains("Naga terbuka: 0", s.Screen);
            s.Do("click X");
            // The progress reads as points out of the table's minFan of 3.
            Assert.Matches("text \"\\d+ / 3\"", s.Screen);
            s.Do("click " + Lang.Get("POINTS_ROUND"));
            Assert.Contains("Half Flush", s.Screen);
            Assert.Contains("TOTAL", s.Screen);
        }

        [Fact]
        public void InHouseModeAHandTileCanBeDraggedSidewaysToRearrange()
        {
            // With p1 active and no draw yet, it is not p0's turn, so a drag inside the hand
            // rearranges tiles instead of discarding one.
            using var s = Restored(Table(1, "p1", WaitsOnFiveMan, drawn: false));
            var first = s.At("tile 1m:0").Split(' ');
            var last = s.At("tile C:1").Split(' ');
            // 1m:0 starts leftmost and is dropped 40 pixels past C:1 and nearly level with the
            // hand, so it lands after C:1.
            s.Do($"drag {first[0]} {first[1]} {int.Parse(last[0]) + 40} {int.Parse(first[1]) + 5}");
            s.Player.Wait(.5f);
            Assert.True(int.Parse(s.At("tile 1m:0").Split(' ')[0]) > int.Parse(s.At("tile C:1").Split(' ')[0]), s.Screen);
            // The hand still has 13 tiles: nothing was discarded.
            Assert.Equal(13, Round(s)["ownHand"].Count());
        }

        [Fact]
        public void MatchOptionsDuringAGameApplyFromTheNextHand()
        {
            using var s = Restored(Table(1, "p0", Winning));
            // The mode and tempo are chosen mid-hand; the wait lets the choices be sent before the
            // panel is closed.
            s.Do("click PENGATURAN", "click " + Lang.BTN_MODE, "click CHICKEN", "click " + Lang.TEMPO_HARD, "wait 3", "click LANJUT");
            s.Until(() => !s.Game.Busy && !s.Game.InputPending);
            // The current hand still plays by its own rules, so the winning hand can still call
            // HU.
            s.Do("click HU");
            s.UntilScreen(Lang.BTN_NEXT);
            s.Do("click " + Lang.BTN_NEXT);
            s.Until(() => (string)s.Game.State["ruleMode"] == "chicken", 10, "chicken rules");
            // Choosing the hard tempo is kept by the engine as the "expert" difficulty.
            Assert.Equal("expert", (string)s.Game.State["difficulty"]);
        }

        [Fact]
        public void QuickStartOpensALocalTable()
        {
            // The player runs as its own process in a new data folder with a 60-second limit and
            // the quick-start flag, and prints its screen before quitting.
            var output = Session.RunPlayer(Session.NewFolder(), null, 60, new[] { "-lorvevanQuick" }, "wait 3", "screen", "quit");
            Assert.Contains("button \"MULAI MESIN\"", output);
        }

        [Fact]
        public void GameplayCaptureStartsAGameAndSavesItsPicture()
        {
            var data = Session.NewFolder();
            // No commands are sent: the capture flag alone starts a game, saves a picture into the
            // data folder and reports that it did.
            var output = Session.RunPlayer(data, null, 60, new[] { "-lorvevanGameplayCapture" });
            Assert.Contains("LORVEVAN_CAPTURE_SAVED", output);
            Assert.DoesNotContain("Mesin permainan", output);
            Assert.True(File.Exists(Path.Combine(data, "SelvoTec-gameplay.png")));
        }
    }
}
