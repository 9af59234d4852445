/*
 * Runs one mahjong table session in one of two ways: through a bundled JavaScript engine executed
 * by Jint on a worker thread, or through JSON POSTs to a remote server. The latest JSON snapshot
 * is kept in State. Player commands pass through Send and SendQueued, which allow one input at a
 * time, wait until no call is Busy, and drop the input if the hand or claim window changed
 * meanwhile. Update polls the engine or server between inputs. Every reply goes through Accept,
 * which copies shared settings, remembers the room, and raises Changed unless version and code
 * match the previous snapshot. A generation counter, bumped by ClearLocal, makes replies that land
 * after the table was cleared be ignored.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using Jint;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace SelvoTec
{
    public class GameService : MonoBehaviour
    {
        public string RuleMode = "house";
        public string Difficulty = "beginner";
        public string Stack = "highest";
        public string JokerFace;
        public string IndicatorFace;
        /// <summary>
        /// Replaced by Accept from the reply's "disqualified" array, and empty when that field is
        /// absent.
        /// </summary>
        public string[] Disqualified = new string[0];
        public bool TutorialMode;
        /// <summary>
        /// Consulted by Action only while TutorialMode is on, and ClearLocal resets it to null.
        /// </summary>
        public Func<JObject, bool> TutorialActionAllowed;
        /// <summary>
        /// While true, Update sends no polls, the same as during an input or a tutorial.
        /// </summary>
        public bool InteractionHeld;
        public string ConnectionMessage { get; private set; } = "";
        public string ServerUrl { get; set; } = "https://mahjong-server.example/mahjong-api";
        public bool InputPending { get; private set; }
        public JObject State { get; private set; }
        public bool Online { get; private set; }
        public bool Busy { get; private set; }
        public event Action Changed;
        public event Action<string> Failed;
        /// <summary>
        /// Accept sets the offset as serverTime minus local time, so a server 1500 ms ahead yields
        /// local ms + 1500, and offline play uses the plain local clock.
        /// </summary>
        public long ServerNow => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + (Online ? serverOffset : 0);
        public string Token => string.IsNullOrEmpty(AccountToken) ? token : AccountToken;
        /// <summary>
        /// Trailing slashes are stripped so that appending "/api/game" or "/api/rooms" never
        /// produces a double slash.
        /// </summary>
        public string BaseUrl => ServerUrl.TrimEnd('/');

        /// <summary>
        /// Created lazily by the first Local call and dropped by ResetEngine, so a cleared table
        /// starts from a freshly executed script.
        /// </summary>
        private Engine engine;
        private string script;
        private string token, code;
        /// <summary>
        /// Measured in Time.unscaledTime seconds, so polling keeps its pace when timeScale is
        /// changed.
        /// </summary>
        private float nextPoll;
        private long serverOffset;
        /// <summary>
        /// Each in-flight Local or Request call captures this value and discards its result if
        /// ClearLocal has incremented it since.
        /// </summary>
        private int generation;
        public string AccountToken;
        public bool PublicRoom;
        /// <summary>
        /// Milliseconds that Local waits before its next engine call; it is consumed after one use.
        /// </summary>
        private int qaDelay;
        /// <summary>
        /// Makes the next Accept raise Changed even when version and code equal the current
        /// snapshot.
        /// </summary>
        private bool forceRestoreNotify;

        void Awake()
        {
            script = Resources.Load<TextAsset>("mcr-engine").text;
            // The stored token defaults to a fresh GUID and is written back, so a generated token
            // is reused on later launches.
            token = PlayerPrefs.GetString("lorvevan-token", Guid.NewGuid().ToString("N"));
            PlayerPrefs.SetString("lorvevan-token", token);
            ServerUrl = PlayerPrefs.GetString("lorvevan-server", "https://mahjong-server.example/mahjong-api");
            // A stored blank server string falls back to the built-in default.
            if (string.IsNullOrWhiteSpace(ServerUrl)) { ServerUrl = "https://mahjong-server.example/mahjong-api"; }
        }
        void Update()
        {
            // No poll is sent while an input is queued, the tutorial runs, or interaction is held,
            // so a poll cannot race a pending action.
            if (TutorialMode || InputPending || InteractionHeld) { return; }
            // Fast 0.35 s polling applies while match or preparation is anything but an explicit
            // JSON null; a missing key also counts, because null?.Type differs from
            // JTokenType.Null. Offline play sends a tick op to the engine instead.
            if (State != null && !Busy && Time.unscaledTime >= nextPoll
                && (State["match"]?.Type != JTokenType.Null || State["preparation"]?.Type != JTokenType.Null))
            {
                nextPoll = Time.unscaledTime + 0.35f;
                if (Online) { StartCoroutine(Request(new JObject { ["op"] = "state", ["code"] = code })); }
                else { Local(new JObject { ["op"] = "tick" }); }
            }
            else if (Online && State != null && !Busy && Time.unscaledTime >= nextPoll)
            {
                // An online idle lobby is polled once a second, while an offline idle table is not
                // polled at all.
                nextPoll = Time.unscaledTime + 1f;
                StartCoroutine(Request(new JObject { ["op"] = "state", ["code"] = code }));
            }
        }
        public void Create(string name, bool online)
        {
            if (Busy) { return; }
            Online = online;
            // The minimum fan count defaults to 3 when no preference was saved.
            int minFan = PlayerPrefs.GetInt("lorvevan-min-fan", 3);
            // Custom rules are sent only when the rule config differs from its defaults.
            var customRules = LorvevanRuleConfig.IsDefault() ? null : LorvevanRuleConfig.ToJson();
            if (online)
            {
                if (!ValidServer()) { return; }
                var onlineCreate = new JObject { ["op"] = "create", ["name"] = name, ["mode"] = "online", ["ruleMode"] = RuleMode, ["difficulty"] = Difficulty, ["stack"] = Stack, ["minFan"] = minFan };
                if (customRules != null) { onlineCreate["customRules"] = customRules; }
                if (PublicRoom) { onlineCreate["public"] = true; }
                StartCoroutine(Request(onlineCreate));
            }
            else
            {
                var localCreate = new JObject { ["op"] = "create", ["name"] = name, ["ruleMode"] = RuleMode, ["difficulty"] = Difficulty, ["stack"] = Stack, ["minFan"] = minFan };
                if (customRules != null) { localCreate["customRules"] = customRules; }
                Local(localCreate);
            }
        }
        public void Join(string name, string room)
        {
            if (Busy) { return; }
            // Joining is always online, and ValidServer resets Online to false when the URL is
            // unusable.
            Online = true;
            if (!ValidServer()) { return; }
            // Room codes are trimmed and upper-cased, so " ab12 " is sent as "AB12".
            StartCoroutine(Request(new JObject { ["op"] = "join", ["name"] = name, ["code"] = room.Trim().ToUpperInvariant() }));
        }

        private bool ValidServer()
        {
            // Only absolute http or https URLs are accepted, and a relative path or another scheme
            // raises Failed.
            if (!Uri.TryCreate(ServerUrl, UriKind.Absolute, out var server) || (server.Scheme != "https" && server.Scheme != "http"))
            {
                Online = false;
                Failed?.Invoke("Alamat server belum diatur. Buka pengaturan online.");
                return false;
            }
            // Only a URL that passed the check is persisted for later launches.
            PlayerPrefs.SetString("lorvevan-server", ServerUrl);
            return true;
        }
        public bool Action(JObject action)
        {
            // Returning true only means the tutorial filter passed, because Send still drops the
            // action if another input is pending.
            if (TutorialMode && TutorialActionAllowed != null && !TutorialActionAllowed(action)) { return false; }
            Send(new JObject { ["op"] = "action", ["action"] = action });
            return true;
        }
        /// <summary>
        /// These ops use the same single-input queue as Action.
        /// </summary>
        public void StartMatch() { Send(new JObject { ["op"] = "start" }); }
        public void RollOpening() { Send(new JObject { ["op"] = "roll" }); }
        public void Next() { Send(new JObject { ["op"] = "next" }); }
        public void Kick(string seatId)
        {
            // Kick skips the input queue and posts directly, using the room code from the last
            // accepted reply.
            if (Busy) { return; }
            StartCoroutine(Request(new JObject { ["op"] = "kick", ["code"] = code, ["seatId"] = seatId }));
        }
        public void UpdateConfig()
        {
            int minFan = PlayerPrefs.GetInt("lorvevan-min-fan", 3);
            var customRules = LorvevanRuleConfig.IsDefault() ? null : LorvevanRuleConfig.ToJson();
            var configUpdate = new JObject { ["op"] = "update-config", ["ruleMode"] = RuleMode, ["difficulty"] = Difficulty, ["stack"] = Stack, ["minFan"] = minFan };
            if (customRules != null) { configUpdate["customRules"] = customRules; }
            // Without a snapshot nothing is sent; online updates carry the snapshot version with
            // the room code.
            if (State != null)
            {
                if (Online)
                {
                    configUpdate["code"] = code; configUpdate["version"] = State["version"];
                    StartCoroutine(Request(configUpdate));
                }
                else
                {
                    Local(configUpdate);
                }
            }
        }
        public JArray PublicRooms { get; private set; }
        public void ListRooms(Action callback = null) { StartCoroutine(FetchRooms(callback)); }
        private IEnumerator FetchRooms(Action callback)
        {
            using var r = new UnityWebRequest(BaseUrl + "/api/rooms", "GET");
            r.downloadHandler = new DownloadHandlerBuffer(); r.timeout = 8;
            yield return r.SendWebRequest();
            // An empty body, unparseable JSON, or a missing rooms array all leave an empty list,
            // and the callback runs in every case.
            try { PublicRooms = JObject.Parse(r.downloadHandler.text)["rooms"] as JArray ?? new JArray(); }
            catch { PublicRooms = new JArray(); }
            callback?.Invoke();
        }
        private void Send(JObject q)
        {
            if (InputPending) { return; }
            // The query is deep-cloned, so the code, version and requestId added later never
            // change the caller's object.
            StartCoroutine(SendQueued((JObject)q.DeepClone()));
        }
        private IEnumerator SendQueued(JObject q)
        {
            // Held until the op finishes or is rejected, which blocks further Send calls and
            // Update polling.
            InputPending = true;
            // The hand number and open claim tile are captured before waiting, so any change made
            // by a poll in flight can be detected.
            int? hand = State?["match"] is JObject ? (int?)State["match"]["handNumber"] : null;
            string claim = State?["match"] is JObject ? (string)(State["match"]["currentRound"]["claimWindow"] as JObject)?["tileId"] : null;
            bool claiming = (string)q["action"]?["type"] == "claim-discard" || (string)q["action"]?["type"] == "pass-claim";
            while (Busy) { yield return null; }
            bool stillValid = State != null;
            if ((string)q["op"] == "action")
            {
                // An action survives only when the hand is unchanged, and for claim or pass, when
                // the claim tile is unchanged; hand 4 becoming 5 during the wait drops it.
                stillValid = State?["match"] is JObject && (int?)State["match"]["handNumber"] == hand
                    && (!claiming || ((string)(State["match"]["currentRound"]["claimWindow"] as JObject)?["tileId"] == claim));
            }
            if (!stillValid)
            {
                InputPending = false;
                Failed?.Invoke("Giliran sudah berubah; pilih aksi yang tersedia.");
                yield break;
            }
            if (Online)
            {
                q["code"] = code;
                // The version comes from the freshest snapshot after waiting, not from the moment
                // the action was chosen.
                q["version"] = State?["version"];
                // Yielding the Request enumerator runs it inline, so InputPending stays set until
                // the server has answered.
                yield return Request(q);
            }
            else
            {
                Local(q);
                // Local returns at its first await, so the loop waits until its finally block
                // clears Busy.
                while (Busy) { yield return null; }
            }
            InputPending = false;
        }
        // A maximal learned hand always completes instantly in
        // the engine, so browser QA needs to observe the transient busy state
        // (instead of infer it from intended timer code). Send exactly one diagnostic
        // poll after a normal loading-state delay and no other input.
        public void BeginBusyPollForQA()
        {
            // A 180 ms delay is consumed by the following Local call.
            qaDelay = 180;
            Local(new JObject { ["op"] = "tick" });
        }
        private async void Local(JObject q)
        {
            // A call that arrives while another engine or server call is running is dropped
            // without notice.
            if (Busy) { return; }
            Busy = true;
            int gen = generation;
            // Engine errors, the 20 s script timeout, and parse errors thrown by Accept all
            // surface through Failed; the finally block clears Busy only for the same generation
            // and always pushes the next poll 0.7 s out.
            try
            {
                if (qaDelay > 0) { int delay = qaDelay; qaDelay = 0; await Task.Delay(delay); }
                // The query is serialized on the main thread before the worker thread starts.
                string raw = q.ToString(Formatting.None), output = await Task.Run(() =>
                {
                    // The worker reads the field once, so a ResetEngine during the call does not
                    // swap the engine this call uses.
                    var current = engine;
                    if (current == null)
                    {
                        // The script is executed once per engine, so later calls reuse its global
                        // state.
                        current = engine = new Engine(c => c.TimeoutInterval(TimeSpan.FromSeconds(20)));
                        current.Execute(script);
                    }
                    // The script exchanges JSON strings through lorvevanRpc in both directions.
                    return current.Invoke("lorvevanRpc", raw).AsString();
                });
                // A table cleared while the engine worked stays cleared.
                if (gen == generation) { Accept(output); }
            }
            catch (Exception e) { Failed?.Invoke("Mesin permainan: " + e.Message); }
            finally { if (gen == generation) { Busy = false; } nextPoll = Time.unscaledTime + 0.7f; }
        }
        private IEnumerator Request(JObject q)
        {
            // Busy stays set across both attempts and the retry pause.
            Busy = true;
            const float ForceRecoveryDelay = 3f;
            int gen = generation;
            // A confirmed retry can be processed before its stale success
            // response reaches us. Give every input a stable replay identity.
            if ((string)q["op"] != "state" && q["requestId"] == null) { q["requestId"] = Guid.NewGuid().ToString("N"); }
            // Serialized once so a retry resends the identical body and requestId.
            string body = q.ToString(Formatting.None);
            // At most two attempts are made: one retry after a transient failure.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                using (var request = new UnityWebRequest(BaseUrl + "/api/game", "POST"))
                {
                    request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(body));
                    request.downloadHandler = new DownloadHandlerBuffer();
                    request.SetRequestHeader("Content-Type", "application/json");
                    // The session header follows the same account-over-device choice as Token.
                    request.SetRequestHeader("X-Lorvevan-Session", string.IsNullOrEmpty(AccountToken) ? token : AccountToken);
                    request.timeout = 12;
                    yield return request.SendWebRequest();
                    // The stale-state dialog may close this service while a poll is
                    // in flight. Never let an old response repopulate the cleared menu.
                    if (gen != generation) { yield break; }
                    // Code 0, meaning no HTTP response such as a network error or timeout, and any
                    // 5xx count as transient.
                    bool transient = request.responseCode == 0 || request.responseCode >= 500;
                    if (transient && attempt == 0)
                    {
                        ConnectionMessage = "MENYAMBUNG";
                        yield return new WaitForSecondsRealtime(0.7f);
                        if (gen != generation) { yield break; } // never retry against a closed session
                        continue;
                    }
                    try
                    {
                        if (transient)
                        {
                            ConnectionMessage = "KONEKSI PUTUS";
                            Failed?.Invoke("Koneksi terputus. Meja tetap tersimpan; game akan mencoba menyambung lagi.");
                        }
                        else if (request.responseCode == 409)
                        {
                            ConnectionMessage = "SINKRONISASI";
                            Failed?.Invoke("Meja berubah. Memuat keadaan terbaru; pilih aksi yang masih tersedia.");
                        }
                        else { ConnectionMessage = ""; Accept(request.downloadHandler.text); }
                    }
                    catch (Exception) { Failed?.Invoke("Respons server tidak valid."); }
                    // A 409 reloads after 0.05 s, a second transient failure backs off 3 s, and
                    // anything else polls again in 1 s.
                    nextPoll = Time.unscaledTime + (request.responseCode == 409 ? 0.05f : transient ? ForceRecoveryDelay : 1f);
                    break;
                }
            }
            // Not reached after a generation change, where ClearLocal has already cleared Busy.
            Busy = false;
        }
        private void Accept(string json)
        {
            // Invalid JSON throws here and is reported by the caller's catch.
            var root = JObject.Parse(json);
            // A reply with left true clears the whole table.
            if ((bool?)root["left"] == true) { ClearLocal(); return; }
            if (Online && root["serverTime"] != null) { serverOffset = (long)root["serverTime"] - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
            if (root["error"] != null)
            {
                // Online errors forget the saved room so it is not offered for rejoining.
                if (Online) { PlayerPrefs.DeleteKey("lorvevan-last-room"); PlayerPrefs.Save(); }
                Failed?.Invoke(root["error"].ToString());
                return;
            }
            // A snapshot counts as unchanged only when both version and room code match.
            bool sameState = !forceRestoreNotify && State != null && (int?)State["version"] == (int?)root["version"] && (string)State["code"] == (string)root["code"];
            forceRestoreNotify = false;
            State = root; code = (string)root["code"];
            string sharedRuleMode = (string)root["ruleMode"];
            // Online, the server's rule mode and difficulty overwrite local choices, and empty
            // values keep the local ones.
            if (Online && !string.IsNullOrEmpty(sharedRuleMode)) { RuleMode = sharedRuleMode; }
            string sharedDifficulty = (string)root["difficulty"];
            if (Online && !string.IsNullOrEmpty(sharedDifficulty)) { Difficulty = sharedDifficulty; }
            JokerFace = (string)root["joker"]; IndicatorFace = (string)root["indicator"];
            Disqualified = root["disqualified"]?.Select(v => v.ToString()).ToArray() ?? new string[0];
            if (Online)
            {
                // Room code and server are saved together so a later rejoin targets the same
                // server.
                PlayerPrefs.SetString("lorvevan-last-room", code ?? "");
                PlayerPrefs.SetString("lorvevan-last-room-server", ServerUrl);
                PlayerPrefs.Save();
            }
            if (!sameState) { Changed?.Invoke(); }
        }

        // Load the tutorial snapshot through the normal
        // engine restore path. It is local, offline, and server-free.
        public void LoadTutorial(string state)
        {
            if (Busy || InputPending) { return; }
            // The forced notify guarantees Changed even if the snapshot repeats the current
            // version and code.
            TutorialMode = true; Online = false; forceRestoreNotify = true;
            Local(new JObject { ["op"] = "restore", ["state"] = state });
        }
        public void RestoreForQA(string state)
        {
            // QA passes its game snapshot to the engine's
            // `restore` operation, the same path the game itself uses.
            Online = false; State = null; Changed?.Invoke();
            // With State null, the restore reply always counts as changed; Local drops it if a
            // call is already Busy.
            Local(new JObject { ["op"] = "restore", ["state"] = state });
        }
        public void Leave()
        {
            if (InputPending) { return; }
            if (Online && State != null && !Busy)
            {
                // Only a finished or match-complete online table asks the server to leave, and its
                // left reply then clears locally; mid-match tables just clear locally.
                bool terminal = State["match"]?.Type == JTokenType.Null && State["preparation"]?.Type == JTokenType.Null;
                bool complete = (string)(State["match"] as JObject)?["phase"] == "match-complete";
                if (terminal || complete) { StartCoroutine(Request(new JObject { ["op"] = "leave", ["code"] = code })); return; }
            }
            ClearLocal();
        }
        // Drop the local engine when the table is cleared.
        private void ResetEngine() { engine = null; }
        private void ClearLocal()
        {
            // Bumping generation makes every pending Local or Request result be discarded.
            generation++;
            Busy = false; InputPending = false; InteractionHeld = false; TutorialMode = false; TutorialActionAllowed = null; State = null; Online = false; code = null; ResetEngine(); ConnectionMessage = "";
            PlayerPrefs.DeleteKey("lorvevan-last-room");
            PlayerPrefs.Save();
            Changed?.Invoke();
        }
    }
}
