using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Jint;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelvoTec;
using Xunit;

namespace Lorvevan.Tests;

// The rules engine as GameService runs it (a JSON request in, a seat's JSON view out), from hand-written snapshots.
public class EngineTests
{
    sealed class Table
    {
        static readonly string Script = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "mcr-engine.txt"));
        /// <summary>
        /// The 20 s timeout makes a runaway script fail the test instead of hanging it.
        /// </summary>
        readonly Engine engine = new Engine(c => c.TimeoutInterval(TimeSpan.FromSeconds(20)));
        public Table() => engine.Execute(Script);
        /// <summary>
        /// Requests and answers pass as JSON strings, just as GameService sends them.
        /// </summary>
        public JObject Call(JObject q) => JObject.Parse(engine.Invoke("lorvevanRpc", q.ToString(Formatting.None)).AsString());
        // GameService (seat p0) sends no seat; the other seats answer with "seat", as online players do.
        public JObject Call(string op, string seat = null) => Send(new JObject { ["op"] = op }, seat);
        public JObject Act(string type, string seat = null) => Act(new { type }, seat);
        public JObject Act(object action, string seat = null) => Send(new JObject { ["op"] = "action", ["action"] = JObject.FromObject(action) }, seat);
        JObject Send(JObject q, string seat) { if (seat != null) q["seat"] = seat; return Call(q); }
        /// <summary>
        /// The state goes in as a JSON string inside the request, not as a nested object.
        /// </summary>
        public JObject Restore(Snap s) => Call(new JObject { ["op"] = "restore", ["state"] = s.State.ToString(Formatting.None) });
    }

    // A snapshot (missing fields get the engine's defaults): p0..p3 sit E S W N, all human, p0 is to discard. Faces become
    // ids ("5m" → "5m:0", the next → "5m:1"). Each seat has an old discard in the pond (no Tian/Di Hu) unless pond is null.
    sealed class Snap
    {
        const long Later = 4102444800000; // due / nextBot in 2100: nothing runs on its own
        readonly Dictionary<string, int> copies = new Dictionary<string, int>();
        public readonly JObject State;
        public JObject Round => (JObject)State["round"];
        /// <summary>
        /// A player entry is created on first use. Seats that are never mentioned get no entry and
        /// fall back to the engine's defaults.
        /// </summary>
        JObject Player(string seat) => (JObject)(Round["players"][seat] ??= JObject.Parse("{hand: [], flowers: [], melds: []}"));

        public Snap(string mode = "house", int minFan = 3, string pond = "2s 4s 7p 2p")
        {
            // The tests rely on version 10: a rejected request leaves it at 10, and one accepted
            // action makes it 11.
            State = JObject.Parse($"{{version: 10, due: {Later}, nextBot: {Later}, config: {{ruleMode: '{mode}', difficulty: 'standard', minFan: {minFan}}}}}");
            State["seats"] = new JArray(Enumerable.Range(0, 4).Select(i => new JObject { ["id"] = "p" + i, ["bot"] = false, ["wind"] = "ESWN".Substring(i, 1) }));
            // With head 53, the deal has already taken 53 tiles. With breakStack 10, the next head
            // slot is 20 + 53 = 73.
            State["round"] = JObject.Parse("{breakStack: 10, head: 53, tail: 0, wall: {}, active: 'p0', stage: 'discard', source: 'head', players: {}}");
            // Pond tiles are assigned to p0, p1, … in order, so a shorter pond gives fewer seats
            // an old discard.
            Round["pond"] = new JArray(Ids(pond ?? "").Select((id, i) => new JObject { ["id"] = id, ["by"] = "p" + i }));
        }
        /// <summary>
        /// One counter per face is shared by hands, melds, flowers, pond and wall, so no two tiles
        /// get the same id. The first 5m gets -1 + 1 = 0.
        /// </summary>
        JArray Ids(string faces) => new JArray(faces.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(f => f + ":" + (copies[f] = copies.GetValueOrDefault(f, -1) + 1)));
        public Snap Hand(string seat, string faces, string flowers = "") { Player(seat)["hand"] = Ids(faces); Player(seat)["flowers"] = Ids(flowers); return this; }
        public Snap Meld(string seat, string kind, string faces, bool concealed = false) { ((JArray)Player(seat)["melds"]).Add(new JObject { ["kind"] = kind, ["tiles"] = Ids(faces), ["concealed"] = concealed }); return this; }
        /// <summary>
        /// In the draw stage nothing has been drawn yet, so source is cleared.
        /// </summary>
        public Snap Turn(string seat, string stage = "discard") { Round["active"] = seat; Round["stage"] = stage; Round["source"] = stage == "draw" ? null : "head"; return this; }
        public Snap Empty() { Round["head"] = 100; Round["tail"] = 44; return this; } // all 144 tiles taken
        // The next tiles at the head (slot breakStack*2 + head, going up) and at the tail (breakStack*2 - 1 - tail, going down).
        public Snap Wall(string head, string tail = "")
        {
            // The extra 144 keeps the tail index non-negative before the %. With breakStack 10,
            // head 53 and tail 0, the first head tile goes in (164 + 53) % 144 = 73 and the first
            // tail tile in (164 - 1) % 144 = 19.
            int b = (int)Round["breakStack"] * 2 + 144, h = (int)Round["head"], t = (int)Round["tail"];
            foreach (var (id, i) in Ids(head).Select((x, i) => (x, i))) Round["wall"][$"{(b + h + i) % 144}"] = id;
            foreach (var (id, i) in Ids(tail).Select((x, i) => (x, i))) Round["wall"][$"{(b - 1 - t - i) % 144}"] = id;
            return this;
        }
    }

    static JToken Round(JObject v) => v["match"]["currentRound"];
    static JToken Legal(JObject v) => Round(v)["legalActions"];
    static JToken Win(JObject v) => Round(v)["winResult"];
    static string[] Ids(JToken tiles) => tiles.Select(t => (string)t["id"]).ToArray();
    static string Last(JObject v) => Ids(Round(v)["ownHand"]).Last();
    static int Discards(JObject v) => Legal(v)["discardTileIds"].Count();
    static string Kinds(JToken options) => string.Join(" ", options.Select(o => (string)o["kind"]));
    static string Melds(JObject v, string seat) => string.Join(" | ", Round(v)["melds"][seat].Select(m => m["kind"] + " " + string.Join(" ", Ids(m["tiles"]))));
    static string Scored(JObject v) => string.Join(", ", Win(v)["analysis"]["occurrences"].Select(o => o["name"] + " " + o["points"]));
    static bool IsNull(JToken t) => t == null || t.Type == JTokenType.Null;
    /// <summary>
    /// These are the bonuses that any closed, flowerless, self-drawn win gets on top of its
    /// patterns.
    /// </summary>
    const string ClosedSelfDraw = "Che Mo 2, Tangan Tertutup 1, Tanpa Bunga 1";

    [Fact]
    public void Deal_Gives53TilesUpFromTheBreak_AndReplacesFlowersFromTheTail()
    {
        // Break at stack 70: the head starts at slot 140 and wraps past 143 to 0; the tail goes down from 139. The plum is
        // dealt to p1 (its second four, k = 4..7); its replacement, the first tail tile, is the spring: a flower again.
        var faces = "mps".SelectMany(c => Enumerable.Range(1, 9).Select(n => $"{n}{c}")).Concat("E S W N C F P".Split(' ')).ToList();
        // Four copies of the 34 faces make 136 plain tiles, with ids ending :0 to :3.
        var plain = new Queue<string>(Enumerable.Range(0, 4).SelectMany(k => faces.Select(f => f + ":" + k)));
        var tiles = new string[144];
        // k = 4 lands at (140 + 4) % 144 = 0. The plum takes that slot without using up a plain
        // tile.
        for (int k = 0; k < 53; k++) tiles[(140 + k) % 144] = k == 4 ? "plum:0" : plain.Dequeue();
        (tiles[139], tiles[138]) = ("spring:0", plain.Dequeue());
        var rest = new Queue<string>(plain.Concat("orchid bamboo chrysanthemum summer autumn winter".Split(' ').Select(f => f + ":0")));
        // The 83 plain tiles left plus 6 flowers fill exactly the 89 empty slots.
        for (int i = 0; i < 144; i++) tiles[i] ??= rest.Dequeue();
        var s = new Snap();
        s.State["phase"] = "rolling";
        s.State["round"] = null;
        s.State["prep"] = JObject.FromObject(new { until = 0, first = new[] { 3, 4 }, second = new[] { 1, 1 }, breakStack = 70, secondPlayerId = "p1", count = 2, tiles });
        var t = new Table();
        t.Restore(s);
        var v = t.Call("tick"); // the dice have rolled: deal

        // Three rounds of four to each player, then one each and the dealer one more: 14/13/13/13.
        var dealt = Enumerable.Range(0, 4).Select(_ => new List<string>()).ToArray();
        // For the first 48, k >> 2 is the block of four and % 4 the seat. Then k = 48..52 go one
        // each, so k = 52 gives the dealer its 14th tile.
        for (int k = 0; k < 53; k++) dealt[k < 48 ? (k >> 2) % 4 : (k - 48) % 4].Add(tiles[(140 + k) % 144]);
        // The plum and the spring both end up among p1's flowers. Only slot 138 ends up in p1's
        // hand.
        dealt[1][dealt[1].IndexOf("plum:0")] = tiles[138];
        for (int i = 0; i < 4; i++)
        {
            var own = Round(t.Call("state", "p" + i));
            // Both sides are sorted, so the order of the hand is not checked.
            Assert.Equal(dealt[i].OrderBy(x => x), Ids(own["ownHand"]).OrderBy(x => x));
            Assert.Equal(i == 1 ? "plum:0 spring:0" : "", string.Join(" ", Ids(own["ownFlowers"])));
        }
        Assert.Equal("playing p0 14", $"{v["match"]["phase"]} {Round(v)["activePlayerId"]} {Discards(v)}"); // the dealer discards first
        var layout = v["wallLayout"];
        Assert.Equal(Enumerable.Range(49, 89), layout["remainingSlots"].Select(x => (int)x)); // (140 + 53) % 144 up to 139 - 2
        // The two flower replacements took 139 and 138, so the tail now stands at 137.
        Assert.Equal("49 137", $"{layout["headSlot"]} {layout["tailSlot"]}");
    }

    [Fact]
    public void DrawnFlower_IsReplacedFromTheTail_UntilTheReplacementIsNoFlower()
    {
        var t = new Table();
        // p0 already holds 9s:0, so the 9s at the tail becomes 9s:1.
        var v = t.Restore(new Snap().Turn("p0", "draw").Hand("p0", "1m 2m 3m 4p 5p 6p 7s 8s 9s E E S W").Wall("plum", "winter 9s"));
        int tail = (int)v["wallLayout"]["tailSlot"];
        v = t.Act("draw");
        Assert.Equal("plum:0 0", $"{Last(v)} {Discards(v)}"); // no discard while a flower is in hand
        v = t.Act("replace-flower");
        Assert.Equal("winter:0 0", $"{Last(v)} {Discards(v)}");
        v = t.Act("replace-flower");
        // The two replacements move the tail down by two slots.
        Assert.Equal($"9s:1 14 {tail - 2}", $"{Last(v)} {Discards(v)} {v["wallLayout"]["tailSlot"]}");
        Assert.Equal(new[] { "plum:0", "winter:0" }, Ids(v["flowersByPlayer"]["p0"]));
    }

    [Theory]
    [InlineData("claim claim claim", "p3", "win")]
    [InlineData("claim claim pass", "p2", "pung")]
    [InlineData("claim pass pass", "p1", "chow")]
    [InlineData("pass pass pass", "p1", "draw")]
    public void ClaimPriority_HuBeatsPongBeatsChow_AndOnlyTheNextPlayerChows(string answers, string taker, string outcome)
    {
        // p0 discards 5m. p1 (next) may CHOW it with 4m 6m; p2 holds 4m 6m too but, not next, may only PONG it;
        // p3 wins with 3m 4m + 5m (and, not next, may not CHOW it).
        var t = new Table();
        var v = t.Restore(new Snap().Hand("p0", "5m 1p 2p 3p 4p 5p 6p 7p 8p 9p E E S S")
            .Hand("p1", "4m 6m 1s 1s 9s 9s W W N N C P 2m").Hand("p2", "5m 5m 4m 6m 2s 3s 7s 8s W N C P 9p")
            .Hand("p3", "3m 4m 9m 9m 2s 3s 4s 6s 7s 8s F F F"));
        int wall = v["wallLayout"]["remainingSlots"].Count();
        // The player who discarded cannot pass on their own discard.
        Assert.False((bool)Legal(t.Act(new { type = "discard", tileId = "5m:0" }))["canPassClaim"]);
        for (int i = 0; i < 3; i++)
        {
            string seat = "p" + (i + 1);
            var options = Legal(t.Call("state", seat))["claimOptions"];
            Assert.Equal(new[] { "chow", "pung", "win" }[i], Kinds(options));
            // Each seat takes its only option.
            v = answers.Split(' ')[i] == "claim" ? t.Act(new { type = "claim-discard", option = options[0] }, seat) : t.Act("pass-claim", seat);
            if (i < 2) Assert.Equal("5m:0", (string)Round(v)["claimWindow"]["tileId"]); // waits for every seat that may claim
        }
        v = t.Call("state", taker);
        Assert.Equal(outcome == "draw", Ids(Round(v)["discardPile"]).Contains("5m:0"));
        if (outcome == "win")
        {
            // The scores start at 0, so p3's score equals the 4 points of its win.
            Assert.Equal("between-hands p3 discard 4 4", $"{v["match"]["phase"]} {Win(v)["winnerId"]} {Win(v)["winMethod"]} {Win(v)["settlement"]["totalFan"]} {v["match"]["scores"]["p3"]}");
            return;
        }
        Assert.True(IsNull(Round(v)["claimWindow"]) && taker == (string)Round(v)["activePlayerId"]);
        if (outcome == "draw") Assert.Equal(0, Discards(v)); // p1 has to draw
        else // the claimer takes the meld and discards without drawing
        {
            // p0's 5m is 5m:0, so p2's two are 5m:1 and 5m:2.
            Assert.Equal(outcome == "pung" ? "pung 5m:1 5m:2 5m:0" : "chow 4m:0 5m:0 6m:0", Melds(v, taker));
            // 13 tiles minus the 2 placed in the meld leaves 11 to discard from. The wall is
            // untouched because the claimer does not draw.
            Assert.Equal($"11 {wall}", $"{Discards(v)} {v["wallLayout"]["remainingSlots"].Count()}");
        }
    }

    [Fact]
    public void Kongs_ConcealedOrFromADiscard_TakeTheirReplacementFromTheTail()
    {
        var t = new Table();
        // 14 tiles minus the 4 of the kong, plus the replacement from the tail, leaves 11 tiles.
        var v = t.Restore(new Snap().Hand("p0", "3p 3p 3p 3p 1m 2m 3m 7s 8s 9s E E S W").Wall("", "9m"));
        int tail = (int)v["wallLayout"]["tailSlot"];
        v = t.Act(new { type = "declare-concealed-kong", tileIds = Legal(v)["concealedKongOptions"].Single()["tileIds"] });
        Assert.Equal("kong 3p:0 3p:1 3p:2 3p:3", Melds(v, "p0"));
        Assert.Equal($"9m:0 11 {tail - 1}", $"{Last(v)} {Discards(v)} {v["wallLayout"]["tailSlot"]}");

        // p2 discards the fourth 8p: p0 may KONG or PONG it.
        t.Restore(new Snap().Turn("p2").Hand("p0", "8p 8p 8p 1m 2m 3m 7s 8s 9s E E S W").Hand("p2", "8p 1s 2s 4s 5s 6s 7s N N C C F P 9p").Wall("", "9m"));
        // p0's three 8p are created first, so p2's copy is 8p:3.
        t.Act(new { type = "discard", tileId = "8p:3" }, "p2");
        var options = Legal(t.Call("state"))["claimOptions"];
        Assert.Equal("kong pung", Kinds(options));
        v = t.Act(new { type = "claim-discard", option = options[0] });
        Assert.Equal("kong 8p:0 8p:1 8p:2 8p:3", Melds(v, "p0"));
        // The turn moves from p2 straight to p0, skipping p3.
        Assert.Equal($"p0 9m:0 11 {tail - 1}", $"{Round(v)["activePlayerId"]} {Last(v)} {Discards(v)} {v["wallLayout"]["tailSlot"]}");
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AddedKong_OpensAWindowToRobIt_ElseCompletesFromTheTail(bool robbed)
    {
        // p1 (next after p0) waits on 7s with 5s 6s; p0 adds its drawn 7s to its PONG of 7s.
        var t = new Table();
        var v = t.Restore(new Snap().Meld("p0", "pung", "7s 7s 7s").Hand("p0", "7s 1m 2m 3m 4p 5p 6p E E S W")
            .Hand("p1", "5s 6s 1p 1p 1p 2p 3p 4p C C C N N").Wall("", "9m"));
        var added = Legal(v)["addedKongOptions"].Single();
        v = t.Act(new { type = "declare-added-kong", meldIndex = added["meldIndex"], tileId = added["tileId"] });
        Assert.Equal("added-kong 7s:3", $"{Round(v)["claimWindow"]["kind"]} {Round(v)["claimWindow"]["tileId"]}");
        var options = Legal(t.Call("state", "p1"))["claimOptions"];
        Assert.Equal("win", Kinds(options)); // no CHOW of a kong's tile
        // On an added-kong window only claim-added-kong-win is accepted. claim-discard is
        // rejected.
        Assert.True(t.Act(new { type = "claim-discard", option = options[0] }, "p1").ContainsKey("error"));
        t.Act(robbed ? (object)new { type = "claim-added-kong-win", option = options[0] } : new { type = "pass-claim" }, "p1");
        v = t.Call("state");
        Assert.Equal(robbed ? "pung 7s:0 7s:1 7s:2" : "kong 7s:0 7s:1 7s:2 7s:3", Melds(v, "p0"));
        if (robbed)
        {
            // p1's C C C brings PONG Naga. A robbed kong counts as a discard win, so there is no
            // Che Mo.
            Assert.Equal("p1 discard: Chicken Hand 0, PONG Naga 2, Tangan Tertutup 1, Tanpa Bunga 1", $"{Win(v)["winnerId"]} {Win(v)["winMethod"]}: {Scored(v)}");
            Assert.Contains("7s:3", Ids(v["revealedHands"]["p1"]));
        }
        else Assert.Equal("9m:0 11", $"{Last(v)} {Discards(v)}");
    }

    // Each LorvevanRuleConfig example's patterns when the dealer draws it late in the hand, closed and without flowers.
    static readonly Dictionary<string, string> Patterns = new Dictionary<string, string>
    {
        ["chicken"] = "Chicken Hand 0", ["ping"] = "Ping Hu 1", ["pungs"] = "All Pongs 3", ["half"] = "Half Flush 3", ["pairs"] = "Seven Pairs 4",
        ["littleDragons"] = "Little 3 Dragons 5, PONG Naga 4", ["full"] = "Full Flush 7", ["bigDragons"] = "Big 3 Dragons 8, PONG Naga 6",
        ["mixed"] = "All Pongs 3, Mixed Terminals 4", ["honours"] = "All Pongs 3, All Honours 10, PONG Naga 2", ["kongs"] = "All Pongs 3, Four Kongs 12",
        ["smallWinds"] = "Half Flush 3, Small 4 Winds 10", ["bigWinds"] = "All Pongs 3, All Honours 10, Big 4 Winds 15",
        ["orphans"] = "13 Orphans 13", ["gates"] = "Full Flush 7, Nine Gates 15",
    };

    [Fact]
    public void ExampleHands_ScoreTheirPatternsAndBonuses_CustomRulesChangeThem()
    {
        var t = new Table();
        Snap Closed(IList<string> faces) // 18 tiles (Four Kongs): each four of a kind is a concealed KONG
        {
            var s = new Snap();
            // Only hands of more than 14 tiles are split into kongs.
            var kongs = faces.Count > 14 ? faces.GroupBy(f => f).Where(g => g.Count() == 4).Select(g => g.Key).ToList() : new List<string>();
            kongs.ForEach(f => s.Meld("p0", "kong", $"{f} {f} {f} {f}", true));
            return s.Hand("p0", string.Join(" ", faces.Where(f => !kongs.Contains(f))));
        }
        Assert.Equal(Patterns.Keys.OrderBy(k => k), LorvevanRuleConfig.Examples.Keys.OrderBy(k => k));
        foreach (var (key, example) in LorvevanRuleConfig.Examples)
        {
            var faces = example;
            if (key == "mixed")
            {
                // The example (1m1m1m 9p9p9p 1s 9s9s E S W N N) is no complete hand: no HU; a complete one is scored instead.
                Assert.True(IsNull(Legal(t.Restore(Closed(faces)))["selfDrawAnalysis"]));
                faces = "1m 1m 1m 9p 9p 9p 9s 9s 9s E E E N N".Split(' ');
            }
            t.Restore(Closed(faces));
            var v = t.Act("declare-self-draw");
            // If the engine returns an error, it shows up in the failure message instead of
            // throwing.
            Assert.Equal(key + ": " + Patterns[key] + ", " + ClosedSelfDraw, key + ": " + (v["error"] ?? Scored(v)));
        }
        // customRules as LorvevanRuleConfig.ToJson sends them: Half Flush off, Che Mo 5 points, Tangan Tertutup off.
        var custom = Closed(LorvevanRuleConfig.Examples["half"]);
        custom.State["config"]["customRules"] = JObject.Parse("{half: {enabled: false, points: 3}, chemo: {enabled: true, points: 5}, concealed: {enabled: false, points: 1}}");
        t.Restore(custom);
        var w = t.Act("declare-self-draw");
        // 5 + 1 = 6. The score started at 0, so the total and p0's score must agree.
        Assert.Equal("Che Mo 5, Tanpa Bunga 1 = 6 = 6", $"{Scored(w)} = {Win(w)["settlement"]["totalFan"]} = {w["match"]["scores"]["p0"]}");
    }

    [Fact]
    public void TianHuAndDiHu_OnlyBeforeAnyDiscardOfTheWinner()
    {
        // An empty pond: the dealer wins on its 14 dealt tiles.
        var t = new Table();
        // With no pond, no seat has discarded yet, so Tian Hu is possible.
        t.Restore(new Snap(pond: null).Hand("p0", "1m 2m 3m 5p 5p 5p 7s 8s 9s E E E C C"));
        Assert.Equal("Chicken Hand 0, Tian Hu 13, " + ClosedSelfDraw, Scored(t.Act("declare-self-draw")));
        // p1 wins on the dealer's first discard.
        t.Restore(new Snap(pond: null).Hand("p0", "C 1p 2p 4p 5p 6p 7p N N P P F 9m 9s").Hand("p1", "1m 2m 3m 5p 5p 5p 7s 8s 9s E E E C"));
        t.Act(new { type = "discard", tileId = "C:0" });
        // A win claim names no hand tiles.
        var v = t.Act(new { type = "claim-discard", option = new { kind = "win", handTileIds = new string[0] } }, "p1");
        // A win on a discard gets no Che Mo.
        Assert.Equal("p1: Chicken Hand 0, Di Hu 13, Tangan Tertutup 1, Tanpa Bunga 1", Win(v)["winnerId"] + ": " + Scored(v));
    }

    [Fact]
    public void Bonuses_DragonPerPong_CheMoOnlySelfDrawn_ConcealedAndNoFlower_SeatFlowers()
    {
        // Self-drawn with an open PONG of C, a PONG of F in hand, and the flowers plum + spring (East's) and summer (South's).
        var t = new Table();
        // That is 2 per dragon PONG (C open, F in hand) and 1 per East flower. The open PONG and
        // the flowers rule out Tangan Tertutup and Tanpa Bunga.
        t.Restore(new Snap().Meld("p0", "pung", "C C C").Hand("p0", "1m 2m 3m F F F 7s 8s 9s E E", "plum spring summer"));
        Assert.Equal("Chicken Hand 0, PONG Naga 4, Che Mo 2, Bunga Kursi 2", Scored(t.Act("declare-self-draw")));
        // Won on p3's discarded C, closed and without flowers: no Che Mo.
        t.Restore(new Snap().Turn("p3").Hand("p0", "1m 2m 3m 5p 5p 5p 7s 8s 9s E E C C").Hand("p3", "C 1s 2s 4s 5s 6s 7s N N P P F 9m 9p"));
        // p0 holds C:0 and C:1, so p3's C is C:2.
        t.Act(new { type = "discard", tileId = "C:2" }, "p3");
        var options = Legal(t.Call("state"))["claimOptions"];
        Assert.Equal("win pung", Kinds(options));
        var v = t.Act(new { type = "claim-discard", option = options[0] });
        Assert.Equal("discard: Chicken Hand 0, PONG Naga 2, Tangan Tertutup 1, Tanpa Bunga 1", Win(v)["winMethod"] + ": " + Scored(v));
    }

    [Theory]
    [InlineData("house", 3, false)]
    [InlineData("house", 2, true)]
    [InlineData("chicken", 3, true)]
    public void HuNeedsTheMinimumPoints_InHouseMode_NotInChickenMode(string mode, int minFan, bool canDeclare)
    {
        // Open CHOW, a flower that is not East's, self-drawn: Chicken Hand 0 + Che Mo 2 = 2 points.
        var t = new Table();
        var v = t.Restore(new Snap(mode, minFan).Meld("p0", "chow", "1m 2m 3m").Hand("p0", "4m 5m 6m 5p 5p 5p 7s 8s 9s E E", "orchid"));
        Assert.Equal($"{minFan} 2 {canDeclare}", $"{Round(v)["lorvevanMinFan"]} {v["huHint"]["points"]} {v["huHint"]["eligible"]}");
        Assert.Equal(canDeclare, !IsNull(Legal(v)["selfDrawAnalysis"]));
        v = t.Act("declare-self-draw");
        if (canDeclare) Assert.Equal("Chicken Hand 0, Che Mo 2", Scored(v));
        else Assert.True(v.ContainsKey("error") && (int)t.Call("state")["version"] == 10);
    }

    [Fact]
    public void Joker_FollowsTheIndicator_AndCompletesASet()
    {
        var t = new Table();
        // The joker is the next face after the indicator: 9s wraps to 1s, winds go E S W N E, and
        // dragons C F P C.
        foreach (var pair in new[] { "4m 5m", "9s 1s", "N E", "P C" })
        {
            var s = new Snap("joker");
            s.Round["indicator"] = pair.Split(' ')[0];
            var v = t.Restore(s);
            Assert.Equal(pair, $"{v["indicator"]} {v["joker"]}");
        }
        // No indicator given: the first non-flower tile from the tail is turned up: 4m, so 5m is wild and stands for the 2m.
        const string hand = "1m 3m 5m 4p 5p 6p 7s 8s 9s E E E C C";
        // The autumn at the tail is a flower and is skipped, so 4m becomes the indicator.
        var w = t.Restore(new Snap("joker").Hand("p0", hand).Wall("", "autumn 4m"));
        Assert.Equal("4m 5m", $"{w["indicator"]} {w["joker"]}");
        Assert.Equal("Chicken Hand 0, " + ClosedSelfDraw, Scored(t.Act("declare-self-draw")));
        // In house mode the 5m is just a 5m.
        w = t.Restore(new Snap("house").Hand("p0", hand).Wall("", "autumn 4m"));
        Assert.True(IsNull(w["joker"]) && IsNull(Legal(w)["selfDrawAnalysis"]));
    }

    [Theory]
    [InlineData(3, "between-hands")]
    [InlineData(4, "match-complete")]
    public void EmptyWall_EndsTheHandDrawn_AndTheFourthHandEndsTheMatch(int hand, string phase)
    {
        var s = new Snap().Turn("p0", "draw").Hand("p0", "1m 2m 3m 4p 5p 6p 7s 8s 9s E E S W").Empty();
        s.State["handNumber"] = hand;
        s.State["scores"] = JObject.Parse("{p0: 7, p1: 2, p2: 0, p3: 13}");
        var t = new Table();
        var v = t.Restore(s);
        Assert.Empty(v["wallLayout"]["remainingSlots"]);
        Assert.True(IsNull(v["wallLayout"]["headSlot"]) && IsNull(v["wallLayout"]["tailSlot"]));
        v = t.Act("draw");
        Assert.Equal(phase, (string)v["match"]["phase"]);
        // A drawn hand changes no scores.
        Assert.True(IsNull(Win(v)) && JToken.DeepEquals(s.State["scores"], v["match"]["scores"]));
        Assert.Equal(4, ((JObject)v["revealedHands"]).Count);
        var next = t.Call("next");
        if (hand == 4) Assert.True(next.ContainsKey("error") && (string)t.Call("state")["match"]["phase"] == "match-complete");
        else // the deal passes on: p1 is East now
        {
            Assert.Equal("ready 4 p1", $"{next["preparation"]["phase"]} {next["preparation"]["handNumber"]} {next["preparation"]["order"][0]}");
            // Once the deal has passed to p1, seat 0 (p0) sits North.
            Assert.Equal("N", (string)next["seats"][0]["wind"]);
        }
    }

    [Fact]
    public void IllegalRequests_AnswerAnError_AndChangeNothing()
    {
        // p0 holds a drawn plum: only replace-flower is legal.
        var t = new Table();
        t.Restore(new Snap().Hand("p0", "1m 2m 3m 4p 5p 6p 7s 8s 9s E E S W plum").Wall("", "9m"));
        var illegal = new[]
        {
            "{op: 'action', action: {type: 'discard', tileId: '1m:0'}}", "{op: 'action', action: {type: 'draw'}}",
            "{op: 'action', action: {type: 'declare-self-draw'}}",
            "{op: 'action', action: {type: 'claim-discard', option: {kind: 'pung', handTileIds: ['E:0', 'E:1']}}}",
            "{op: 'action', seat: 'p1', action: {type: 'replace-flower'}}", "{op: 'next'}", "{op: 'roll'}", "{op: 'no-such-op'}",
        };
        foreach (var q in illegal.Select(JObject.Parse))
        {
            var answer = t.Call(q);
            // An error answer carries only the "error" key.
            Assert.True(answer.ContainsKey("error") && answer.Count == 1, q + " → " + answer);
            Assert.Equal(10, (int)t.Call("state")["version"]);
        }
        var v = t.Act("replace-flower");
        Assert.Equal("11 14 plum:0 9m:0", $"{v["version"]} {Discards(v)} {Ids(Round(v)["ownFlowers"]).Single()} {Last(v)}");
    }

    [Fact]
    public void UpdateConfig_DuringAHand_TakesEffectFromTheNextHand()
    {
        var t = new Table();
        t.Restore(new Snap().Turn("p0", "draw").Hand("p0", "1m 2m 3m 4p 5p 6p 7s 8s 9s E E S W").Empty());
        void Rules(JObject view, string config, bool pingBlocked, int fullPoints)
        {
            Assert.Equal(config, $"{view["ruleMode"]} {view["difficulty"]} {Round(view)["lorvevanMinFan"]} joker:{!IsNull(view["joker"])}");
            Assert.Equal(pingBlocked, (bool)view["advice"].Single(p => (string)p["name"] == "Ping Hu")["blocked"]);
            Assert.Equal(fullPoints, (int)view["advice"].Single(p => (string)p["name"] == "Full Flush")["points"]);
        }
        // The new settings do not affect the current hand: house, standard, 3, no joker, Ping Hu
        // open and Full Flush at 7.
        Rules(t.Call(JObject.Parse("{op: 'update-config', ruleMode: 'joker', difficulty: 'expert', stack: 'highest', minFan: 5," +
            " customRules: {ping: {enabled: false, points: 1}, full: {enabled: true, points: 9}}}")), "house standard 3 joker:False", false, 7);
        Assert.Equal("between-hands", (string)t.Act("draw")["match"]["phase"]); // p0 draws on an empty wall
        var v = t.Call("next");
        Assert.Equal("joker expert", $"{v["ruleMode"]} {v["difficulty"]}");
        long until = (long)t.Call("roll")["preparation"]["until"];
        // The 100 ms margin makes the tick land after "until". Math.Max keeps the sleep from going
        // negative.
        Thread.Sleep((int)Math.Max(0, until - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 100)); // the dice roll for 6.5 s
        v = t.Call("tick");
        Assert.Equal("playing 2", $"{v["match"]["phase"]} {v["match"]["handNumber"]}");
        // From hand 2 on, every setting sent applies, including the custom rules.
        Rules(v, "joker expert 5 joker:True", true, 9);
    }
}
