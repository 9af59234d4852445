// A stand-in for the LORVEVAN server, written from the game's callers. This file: the online rooms
// (/api/game, /api/rooms), each run by the game's own mcr-engine script with one seat per human, and
// net.php (ratings and kudos, table chat, blocks and reports).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jint;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LorvevanServer
{
    /// <summary>One online table: its engine, who sits where, its chat events.</summary>
    class Room
    {
        public string Code, Owner = "";
        public bool Public, HandOver;
        public DateTime Created = DateTime.UtcNow, Touched = DateTime.UtcNow;
        public Engine Js;
        public JObject Last; // the last view the engine answered (phase, seats, names)
        public readonly Dictionary<string, string> Sessions = new Dictionary<string, string>(); // token -> seat
        public readonly Dictionary<string, string> Who = new Dictionary<string, string>(); // seat -> player identity
        public readonly HashSet<string> Kicked = new HashSet<string>();
        public readonly List<(long id, string to, string from, JObject body)> Events = new List<(long, string, string, JObject)>();
        public long NextEvent = 1;
        public int Changes; // changes of what the table shows beside its engine's view (stats, portraits), added to the engine's version
        public string Extras; // what it showed last
        public int Version => (int?)Last?["version"] ?? 0;
        public bool Lobby => Last?["match"]?.Type is null or JTokenType.Null && Last?["preparation"]?.Type is null or JTokenType.Null;
        public bool Complete => (string)(Last?["match"] as JObject)?["phase"] == "match-complete";
        public JObject Seat(string id) => (Last?["seats"] as JArray)?.OfType<JObject>().FirstOrDefault(s => (string)s["id"] == id);
    }

    /// <summary>What the game shows of a player: hands played and won, stars, kudos.</summary>
    class Stats
    {
        public int Games, Wins;
        public readonly Dictionary<string, int> Stars = new Dictionary<string, int>(); // rater|room -> 1..5
        public readonly Dictionary<string, int> Kudos = new Dictionary<string, int>();
        public readonly HashSet<string> KudosFrom = new HashSet<string>(); // rater|room|type
    }

    public partial class Server
    {
        static readonly string[] ReactionIds = { "laugh", "wow", "angry", "sad", "clap", "hello" };
        static readonly string[] ReportReasons = { "kasar", "spam", "sara", "pelecehan", "curang", "lainnya" };
        static readonly string[] KudosIds = { "sportif", "ramah", "strategi", "cepat", "guru", "komunikatif" };
        const string CodeLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        Jint.Prepared<Acornima.Ast.Script> engineScript;
        readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        readonly Dictionary<string, string> seen = new Dictionary<string, string>(); // token|requestId -> room code
        readonly Queue<string> seenOrder = new Queue<string>();
        readonly Dictionary<string, Stats> stats = new Dictionary<string, Stats>(); // identity -> stats
        readonly Dictionary<string, HashSet<string>> blocks = new Dictionary<string, HashSet<string>>(); // identity -> blocked identities
        readonly List<JObject> reports = new List<JObject>();
        readonly Random random = new Random();

        void LoadEngine()
        {
            string path = EnginePath ?? Path.Combine(AppContext.BaseDirectory, "Resources", "mcr-engine.txt");
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); !File.Exists(path) && dir != null; dir = dir.Parent)
                path = Path.Combine(dir.FullName, "src", "Assets", "Resources", "mcr-engine.txt");
            engineScript = Engine.PrepareScript(File.ReadAllText(path), "mcr-engine.txt");
        }

        // ---------- /api/game ----------
        JObject Game(JObject q, string token)
        {
            if (string.IsNullOrEmpty(token)) throw new HttpError(401, "Sesi tidak dikenal.");
            string op = (string)q["op"], rid = (string)q["requestId"], key = token + "|" + rid;
            if (op == "create") return Create(q, token, key);
            Room room;
            lock (gate) rooms.TryGetValue(((string)q["code"] ?? "").Trim().ToUpperInvariant(), out room);
            if (room == null) return Stamp(Err("Meja tidak ditemukan."));
            lock (room)
            {
                bool repeated; lock (gate) repeated = rid != null && seen.ContainsKey(key);
                string seat;
                if (op == "join" && !room.Sessions.ContainsKey(token))
                {
                    var joined = Rpc(room, new JObject { ["op"] = "join", ["name"] = Name(q) }, "p0");
                    if (joined["error"] != null) return Stamp(joined);
                    seat = (string)joined["you"];
                    room.Sessions[token] = seat; room.Who[seat] = Identity(token); room.Kicked.Remove(token);
                    Seen(key, room.Code);
                    return View(room, joined);
                }
                if (!room.Sessions.TryGetValue(token, out seat))
                    return Stamp(repeated || room.Kicked.Contains(token) ? new JObject { ["left"] = true } : Err("Anda tidak duduk di meja ini."));
                if (repeated || op == "join" || op == "state") return View(room, Rpc(room, new JObject { ["op"] = "state" }, seat));
                if (op == "leave") return Leave(room, token, seat, key);
                if (!new[] { "start", "roll", "next", "action", "update-config", "kick" }.Contains(op)) return Stamp(Err("Permintaan tidak dikenal."));
                if (q["version"]?.Type == JTokenType.Integer && (int)q["version"] != room.Version)
                    throw new HttpError(409, "Meja berubah.");
                var ask = (JObject)q.DeepClone();
                ask.Remove("code");
                var v = Rpc(room, ask, seat);
                if (v["error"] != null) return Stamp(v);
                if (op == "kick")
                {
                    string gone = (string)q["seatId"], who = room.Sessions.FirstOrDefault(p => p.Value == gone).Key;
                    if (who != null) { room.Sessions.Remove(who); room.Kicked.Add(who); }
                    room.Who.Remove(gone);
                }
                Seen(key, room.Code);
                return View(room, v);
            }
        }

        JObject Create(JObject q, string token, string key)
        {
            Room room = null;
            lock (gate) if (seen.TryGetValue(key, out var old)) rooms.TryGetValue(old, out room);
            if (room != null) // a retry of a create that was done
                lock (room) return View(room, Rpc(room, new JObject { ["op"] = "state" }, room.Sessions.GetValueOrDefault(token, "p0")));
            lock (gate)
            {
                // Tables nobody has asked about for two hours are forgotten.
                foreach (var idle in rooms.Values.Where(r => DateTime.UtcNow - r.Touched > TimeSpan.FromHours(2)).ToList()) rooms.Remove(idle.Code);
                string code;
                do code = new string(Enumerable.Range(0, 5).Select(_ => CodeLetters[random.Next(CodeLetters.Length)]).ToArray());
                while (rooms.ContainsKey(code));
                room = new Room { Code = code, Public = (bool?)q["public"] == true, Js = new Engine(o => o.TimeoutInterval(TimeSpan.FromSeconds(20))) };
            }
            room.Js.Execute(engineScript);
            var ask = new JObject { ["op"] = "create", ["name"] = Name(q), ["mode"] = "online", ["code"] = room.Code };
            foreach (var field in new[] { "ruleMode", "difficulty", "stack", "minFan", "customRules" })
                if (q[field] != null) ask[field] = q[field];
            lock (room)
            {
                var v = Rpc(room, ask, "p0");
                if (v["error"] != null) return Stamp(v);
                room.Sessions[token] = "p0"; room.Who["p0"] = Identity(token);
                lock (gate) rooms[room.Code] = room;
                Seen(key, room.Code);
                return View(room, v);
            }
        }

        // Leaving is for the lobby (the seat is freed) or after the match (the seat stays, for ratings).
        JObject Leave(Room room, string token, string seat, string key)
        {
            if (room.Lobby)
            {
                var v = Rpc(room, new JObject { ["op"] = "leave" }, seat);
                if (v["error"] != null) return Stamp(v);
                room.Who.Remove(seat);
            }
            else if (!room.Complete) return Stamp(Err("Pertandingan masih berjalan."));
            room.Sessions.Remove(token);
            Seen(key, room.Code);
            if (room.Sessions.Count == 0) lock (gate) rooms.Remove(room.Code);
            return Stamp(new JObject { ["left"] = true });
        }

        // Runs one request on the room's engine as `seat`, and keeps what the server needs of the answer.
        JObject Rpc(Room room, JObject q, string seat)
        {
            q["seat"] = seat;
            var v = JObject.Parse(room.Js.Invoke("lorvevanRpc", q.ToString(Formatting.None)).AsString());
            room.Touched = DateTime.UtcNow;
            if (v["error"] != null) return v;
            v["version"] = (int)v["version"] + room.Changes;
            room.Last = v;
            if ((bool?)v["isOwner"] == true) room.Owner = (string)room.Seat((string)v["you"])?["name"] ?? room.Owner;
            // A hand that has just ended counts for everyone at the table, and a win for its winner.
            var match = v["match"] as JObject;
            bool over = (string)match?["phase"] is "between-hands" or "match-complete";
            if (over && !room.HandOver)
            {
                string winner = (string)((match["currentRound"] as JObject)?["winResult"] as JObject)?["winnerId"];
                lock (gate)
                    foreach (var s in (JArray)v["seats"])
                    {
                        string who = IdentityAt(room, (JObject)s);
                        if (who == null) continue;
                        var st = StatsOf(who); st.Games++;
                        if ((string)s["id"] == winner) st.Wins++;
                    }
            }
            room.HandOver = over;
            return v;
        }

        // A seat's view as answered: with serverTime, every seated player's stats, and each signed-in player's portrait and gender.
        JObject View(Room room, JObject v)
        {
            if (v["error"] != null) return Stamp(v);
            v["playerStats"] = PlayerStats(room);
            lock (gate)
                foreach (var s in ((JArray)v["seats"]).OfType<JObject>())
                    if (room.Who.TryGetValue((string)s["id"], out var who) && who.StartsWith("user:") && accounts.TryGetValue(who.Substring(5), out var account))
                    { s["avatar"] = account.Avatar; s["gender"] = account.Gender; }
            // The game redraws when the version changes: a new rating, kudos or portrait is a new version.
            string extras = v["playerStats"].ToString(Formatting.None) + string.Join("|", v["seats"].Select(s => s["avatar"] + "," + s["gender"]));
            if (room.Extras != null && room.Extras != extras) { room.Changes++; v["version"] = (int)v["version"] + 1; }
            room.Extras = extras;
            return Stamp(v);
        }

        JObject PlayerStats(Room room)
        {
            var all = new JObject();
            lock (gate)
                foreach (var s in (room.Last["seats"] as JArray).OfType<JObject>())
                {
                    string who = IdentityAt(room, s);
                    if (who == null) continue;
                    var st = StatsOf(who);
                    all[(string)s["id"]] = new JObject
                    {
                        ["gamesPlayed"] = st.Games, ["wins"] = st.Wins, ["ratingCount"] = st.Stars.Count,
                        ["avgRating"] = st.Stars.Count == 0 ? 0 : Math.Round(st.Stars.Values.Average(), 2),
                        ["kudos"] = JObject.FromObject(st.Kudos),
                    };
                }
            return all;
        }

        JObject PublicRooms()
        {
            // Public tables that someone still polls (the game asks every second or faster while it shows one), newest first.
            Room[] list; lock (gate) list = rooms.Values.Where(r => r.Public && DateTime.UtcNow - r.Touched < TimeSpan.FromMinutes(1)).OrderByDescending(r => r.Created).ToArray();
            var found = new JArray();
            foreach (var room in list)
                lock (room)
                {
                    var seats = (room.Last["seats"] as JArray).OfType<JObject>().ToArray();
                    found.Add(new JObject
                    {
                        ["code"] = room.Code, ["owner"] = room.Owner, ["ruleMode"] = room.Last["ruleMode"],
                        ["humans"] = seats.Count(s => (bool?)s["occupied"] == true && (bool?)s["bot"] != true),
                        ["open"] = room.Lobby ? seats.Count(s => (bool?)s["occupied"] != true) : 0,
                        ["playing"] = !room.Lobby,
                    });
                }
            return new JObject { ["rooms"] = found };
        }

        // ---------- net.php ----------
        JObject Net(JObject q, string token)
        {
            string op = (string)q["op"];
            Room room;
            lock (gate) rooms.TryGetValue(((string)q["code"] ?? "").Trim().ToUpperInvariant(), out room);
            if (room == null) throw new HttpError(404, "Meja tidak ditemukan.");
            lock (room)
            {
                if (string.IsNullOrEmpty(token) || !room.Sessions.TryGetValue(token, out var seat)) throw new HttpError(403, "Anda tidak duduk di meja ini.");
                string me = Identity(token), target = (string)q["target"], them = target != seat && target != null ? room.Who.GetValueOrDefault(target) : null;
                string error = null;
                var answer = new JObject();
                switch (op)
                {
                    case "rate-player":
                    case "give-kudos":
                        if (them == null) throw new HttpError(400, "Pemain tidak dapat dinilai.");
                        lock (gate)
                        {
                            var st = StatsOf(them);
                            if (op == "rate-player")
                            {
                                int stars = (int?)q["stars"] ?? 0;
                                if (stars < 1 || stars > 5) throw new HttpError(400, "Nilai harus 1 sampai 5 bintang.");
                                st.Stars[me + "|" + room.Code] = stars;
                            }
                            else
                            {
                                string kind = (string)q["kudosType"];
                                if (!KudosIds.Contains(kind)) throw new HttpError(400, "Pujian tidak dikenal.");
                                if (st.KudosFrom.Add(me + "|" + room.Code + "|" + kind)) st.Kudos[kind] = st.Kudos.GetValueOrDefault(kind) + 1;
                            }
                        }
                        return new JObject { ["ok"] = true, ["playerStats"] = PlayerStats(room) };
                    case "chat-poll": break;
                    case "chat-send":
                        string kind2 = (string)q["kind"] ?? "text", text = ((string)q["text"] ?? "").Trim();
                        if (kind2 == "reaction" ? !ReactionIds.Contains(text) : kind2 != "text") error = "Reaksi tidak dikenal.";
                        else if (text.Length == 0) error = "Pesan kosong.";
                        else if (text.Length > 160) error = "Pesan terlalu panjang (maksimal 160 huruf).";
                        else Event(room, null, me, new JObject { ["type"] = "chat", ["seat"] = seat, ["name"] = room.Seat(seat)?["name"], ["kind"] = kind2, ["body"] = text });
                        break;
                    case "chat-block":
                    case "chat-unblock":
                    case "chat-report":
                        if (them == null) { error = "Pemain ini tidak dapat dipilih."; break; } // bots and empty seats have no identity here
                        if (op == "chat-report")
                        {
                            string reason = (string)q["reason"];
                            if (!ReportReasons.Contains(reason)) { error = "Pilih alasan laporan."; break; }
                            long id = (long?)q["messageId"] ?? 0;
                            var said = room.Events.FirstOrDefault(e => e.id == id && e.from == them).body;
                            lock (gate) reports.Add(new JObject { ["code"] = room.Code, ["from"] = me, ["about"] = them, ["reason"] = reason,
                                ["note"] = ((string)q["note"] ?? "").Trim(), ["message"] = said?["body"], ["at"] = DateTime.UtcNow });
                            answer["reported"] = true;
                            if ((bool?)q["block"] != true) break;
                        }
                        lock (gate)
                        {
                            if (!blocks.TryGetValue(me, out var mine)) blocks[me] = mine = new HashSet<string>();
                            if (op == "chat-unblock") mine.Remove(them); else mine.Add(them);
                            var players = new JArray(room.Who.Where(p => mine.Contains(p.Value)).Select(p => p.Key).OrderBy(s => s));
                            Event(room, token, me, new JObject { ["type"] = "social-state", ["blocked"] = new JObject { ["players"] = players } });
                        }
                        break;
                    default: throw new HttpError(400, "Permintaan tidak dikenal.");
                }
                answer["events"] = Events(room, token, me, (long?)q["after"] ?? 0);
                if (error != null) answer["error"] = error;
                return answer;
            }
        }

        void Event(Room room, string to, string from, JObject body)
        {
            body.AddFirst(new JProperty("id", room.NextEvent));
            room.Events.Add((room.NextEvent++, to, from, body));
            if (room.Events.Count > 300) room.Events.RemoveAt(0);
        }

        // The events after the cursor that this session may see: its own social state, and chat from players it hasn't blocked.
        JArray Events(Room room, string token, string me, long after)
        {
            HashSet<string> mine; lock (gate) mine = blocks.TryGetValue(me, out var b) ? new HashSet<string>(b) : new HashSet<string>();
            return new JArray(room.Events.Where(e => e.id > after && (e.to == null || e.to == token) && !(e.to == null && mine.Contains(e.from))).Select(e => e.body));
        }

        // ---------- helpers ----------
        // A player is their account when signed in, else their install's token; a bot is its name.
        string Identity(string token) { lock (gate) return sessions.TryGetValue(token, out var user) ? "user:" + user.ToLowerInvariant() : "guest:" + token; }
        static string IdentityAt(Room room, JObject seat) =>
            (bool?)seat["occupied"] != true ? null : (bool?)seat["bot"] == true ? "bot:" + seat["name"] : room.Who.GetValueOrDefault((string)seat["id"]);
        Stats StatsOf(string who) => stats.TryGetValue(who, out var st) ? st : stats[who] = new Stats();
        static string Name(JObject q) { string n = ((string)q["name"] ?? "").Trim(); return n.Length == 0 ? "Pemain" : n.Substring(0, Math.Min(24, n.Length)); }
        static JObject Err(string message) => new JObject { ["error"] = message };
        static JObject Stamp(JObject v) { v["serverTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); return v; }

        void Seen(string key, string code)
        {
            if (key.EndsWith("|")) return; // no requestId
            lock (gate)
            {
                if (!seen.TryAdd(key, code)) return;
                seenOrder.Enqueue(key);
                if (seenOrder.Count > 20000) seen.Remove(seenOrder.Dequeue());
            }
        }
    }
}
