/*
 * Builds the table's social and pre-deal screens: labels on opponents' exposed melds, room chat
 * with quick reactions, player block and report menus, and the dice and wall preparation view.
 * SocialUpdate clears per-room state whenever the online room code changes and polls chat through
 * SocialRequest every 1.5 seconds. SocialRequest runs Support.Request on a worker task and applies
 * only events newer than socialCursor to chatMessages, reactions and blockedSeats, then redraws
 * RefreshChat and DrawReactions. SendChat and SocialAction send through that same coroutine.
 * Preparation draws the seats with zero scores and then either the start prompt or the dice
 * callout with the wall's head and tail tags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace SelvoTec {
    public partial class LorvevanApp : MonoBehaviour {

        /// <summary>
        /// Walks the four seats starting from the local player and places a floating label at the
        /// centre of each exposed meld of every opponent.
        /// </summary>
        void DrawMeldLabels() {
            var state = game.State;
            var round = state["match"]["currentRound"]; var order = round["playerOrder"].Select(v => v.ToString()).ToArray();
            int me = Array.IndexOf(order, (string)state["you"]);
            // Rotating by me makes offset 0 the local player and 1 to 3 the following seats; the
            // modulo assumes exactly four seats.
            for (int offset = 0; offset < 4; offset++) {
                string id = order[(me + offset) % 4];
                var melds = round["melds"][id];
                // Each meld takes its tile count plus one gap slot. A meld whose tiles are null
                // counts as 4 tiles, so a hidden kong still takes 5 slots.
                int slots = melds.Sum(m => (m["tiles"] == null ? 4 : m["tiles"].Count()) + 1);
                // The local hand adds nothing; for opponents a missing hand count defaults to 0.
                int hidden = offset == 0 ? 0 : ((int?)round["otherHandCounts"][id]).GetValueOrDefault();
                int total = slots + hidden;
                int occupied = 0;
                foreach (var meld in melds) {
                    int tileCount = meld["tiles"] == null ? 4 : meld["tiles"].Count();
                    // Only opponents' melds with a visible tile array get a label. Other melds
                    // still advance occupied below, so later labels keep their positions.
                    if (offset != 0 && meld["tiles"] is JArray) {
                        string kind = (string)meld["kind"];
                        // Any kind other than pung or chow is labelled KONG.
                        string text = kind == "pung" ? "PONG" : (kind == "chow" ? "CHOW" : "KONG");
                        var label = Label(content, text, 0, 0, 86, 22, 13, gold, TextAnchor.MiddleCenter).gameObject.AddComponent<LorvevanWorldLabel>();
                        label.Camera = table.Camera; label.Parent = content;
                        // Centres the label on the meld within a row that is itself centred on the
                        // seat. For example, one pung and 10 hidden tiles give total 14, so slot =
                        // 0 + 1 - 6.5 = -5.5, which is -1.87 after scaling by .34.
                        float slot = occupied + (tileCount - 1) / 2f - (total - 1) / 2f;
                        label.Target = table.SeatPosition(offset, slot * .34f) + Vector3.up * (table.SurfaceY + .05f);
                        // Pushes the label away from the tiles on screen: 49 px sideways for seats
                        // 1 and 3, and 48 px up for the seat across.
                        label.Offset = new Vector2(offset == 1 ? 49 : (offset == 3 ? -49 : 0), offset == 2 ? 48 : 0);
                    }
                    // The extra 1 is the same gap slot counted in the sum above, so positions and
                    // total stay consistent.
                    occupied += tileCount + 1;
                }
            }
        }

        /// <summary>
        /// Offline play gives a null code. Any change of code, whether joining, leaving or
        /// switching rooms, wipes the previous room's messages, reactions, mutes, blocks and
        /// cursor, and closes the chat panel.
        /// </summary>
        void SocialUpdate() {
            var code = game.Online ? (string)game.State?["code"] : null;
            if (code != socialRoom) {
                socialRoom = code; socialCursor = 0; chatMessages.Clear(); reactions.Clear(); mutedChat.Clear(); blockedSeats.Clear();
                if (chatPanel) Destroy(chatPanel.gameObject);
            }
            // Unscaled time keeps polling going while timeScale is 0. No new poll starts while a
            // social request is still running.
            if (code != null && !socialBusy && Time.unscaledTime >= nextSocialPoll) {
                nextSocialPoll = Time.unscaledTime + 1.5f;
                StartCoroutine(SocialRequest(new JObject {["op"] = "chat-poll", ["code"] = code, ["after"] = socialCursor}));
            }
            // Iterates a copy so expired entries can be removed from the dictionary inside the
            // loop.
            foreach (var pair in reactions.ToArray()) {
                if (Time.unscaledTime > pair.Value.until) {
                    reactions.Remove(pair.Key);
                    var node = content ? content.Find("Reaction " + pair.Key) : null; if (node) Destroy(node.gameObject);
                }
            }
        }

        /// <summary>
        /// Support.Request runs on the thread pool, and the coroutine yields one frame at a time
        /// until it completes, so the main thread never blocks on the network.
        /// </summary>
        IEnumerator SocialRequest(JObject q) {
            socialBusy = true;
            var task = System.Threading.Tasks.Task.Run(() => Support.Request(q));
            while (!task.IsCompleted) yield return null;
            socialBusy = false;
            if ((string)q["code"] != socialRoom) yield break; // an answer for a room already left
            if (!task.Result.Ok) { if (socialNotice) socialNotice.text = "Obrolan tidak tersedia sementara."; yield break; }
            // The cursor only moves forward, so events repeated by overlapping responses are
            // skipped. An event with no id counts as 0 and is always skipped.
            foreach (var entry in task.Result.Data?["events"] as JArray ?? new JArray()) {
                var id = (long?)entry["id"] ?? 0;
                if (id <= socialCursor) continue;
                socialCursor = id;
                // A social-state event replaces the whole block list rather than merging with it.
                if ((string)entry["type"] == "social-state")
                { blockedSeats.Clear(); foreach (var seat in entry["blocked"]?["players"] as JArray ?? new JArray()) blockedSeats.Add(seat.ToString()); }
                else if ((string)entry["type"] == "chat") {
                    chatMessages.Add((JObject)entry);
                    while (chatMessages.Count > 30) chatMessages.RemoveAt(0);
                    // Maps a reaction id to its display name through its index in ReactionIds. An
                    // unknown id gives index -1, so ElementAtOrDefault returns null and the raw
                    // body is shown instead. Each seat keeps only its latest reaction, visible for
                    // 4 seconds.
                    if ((string)entry["kind"] == "reaction") reactions[(string)entry["seat"]] = (ReactionNames.ElementAtOrDefault(Array.IndexOf(ReactionIds, (string)entry["body"])) ?? (string)entry["body"], Time.unscaledTime + 4);
                }
            }
            // A server error message is toasted even when events in the same response were
            // applied.
            var error = (string)task.Result.Data?["error"]; if (!string.IsNullOrEmpty(error)) Toast(error);
            RefreshChat(); DrawReactions();
        }

        /// <summary>
        /// Sends the cursor with the message, so the reply returns every event since then,
        /// including the sender's own message.
        /// </summary>
        void SendChat(string text, string kind = "text") {
            if (socialRoom == null) { if (socialNotice) socialNotice.text = "Obrolan tersedia saat bermain online."; return; }
            // A second request is refused while one is running, and the player sees a notice.
            if (socialBusy) { if (socialNotice) socialNotice.text = "Sebentar, sedang menyambung..."; return; }
            if (string.IsNullOrWhiteSpace(text)) return;
            StartCoroutine(SocialRequest(new JObject{["op"] = "chat-send", ["code"] = socialRoom,
                ["text"] = text, ["kind"] = kind, ["after"] = socialCursor}));
            // The input is cleared as soon as the request starts, not when the reply arrives.
            if (chatInput) chatInput.text = "";
        }

        /// <summary>
        /// Adds the current room and cursor to a block, unblock or report request. It does not
        /// check socialBusy, so it can overlap a poll; the cursor check drops duplicated events.
        /// </summary>
        void SocialAction(JObject q) {
            if (socialRoom == null) return;
            q["code"] = socialRoom; q["after"] = socialCursor;
            StartCoroutine(SocialRequest(q));
        }

        /// <summary>
        /// Toggles the panel: a second call closes the open one. The panel shifts right by half of
        /// ExtraWidth.
        /// </summary>
        void OpenChat() {
            if (chatPanel) { Destroy(chatPanel.gameObject); return; }
            chatPanel = Box(canvasRoot, 650 + ExtraWidth * .5f, 0, 490, 740,
                new Color(.025f,.11f,.105f,.98f)).rectTransform;
            chatPanel.name = "Table chat";
            Label(chatPanel, "OBROLAN MEJA", -35, 319, 370, 42, 25, gold, TextAnchor.MiddleLeft);
            Button(chatPanel, "X", 195, 321, 50, 42, () => Destroy(chatPanel.gameObject));
            chatBody = Rect("Chat history", chatPanel, 0, 99, 450, 355);
            socialNotice = Label(chatPanel, game.Online ? "Hanya pemain di meja ini." : "Masuk meja online untuk mengobrol.", 0, -90, 440, 35, 18, muted, TextAnchor.MiddleLeft, false);
            chatInput = Input(chatPanel, "", "Tulis pesan...", 0, -145, 440, _ => { });
            chatInput.characterLimit = 160;
            Button(chatPanel, "KIRIM", 0, -210, 440, 48, () => SendChat(chatInput.text), true);
            // Lays out six reaction buttons in two rows of three. Column i % 3 - 1 gives x = -148,
            // 0 and 148, and row i / 3 gives y = -267 and -317. ReactionNames and ReactionIds need
            // at least six entries.
            for (int i = 0; i < 6; i++) {
                int index = i; Button(chatPanel, ReactionNames[i], (i % 3 - 1) * 148, -267 - i / 3 * 50, 140, 42, () => SendChat(ReactionIds[index], "reaction"));
            }
            RefreshChat();
        }

        /// <summary>
        /// Rebuilds the history from scratch on each call. It shows the last five messages whose
        /// seat is not muted, each row 68 px below the previous one.
        /// </summary>
        void RefreshChat() {
            if (!chatBody) return;
            // Destroy takes effect at the end of the frame, so the old rows disappear in the same
            // frame as the new ones appear.
            foreach (Transform child in chatBody) Destroy(child.gameObject);
            var visible = chatMessages.Where(m => !mutedChat.Contains((string)m["seat"])).TakeLast(5).ToArray();
            for (int i = 0; i < visible.Length; i++) {
                JObject message = visible[i];
                string body = (string)message["body"];
                if ((string)message["kind"] == "reaction") {
                    int index = Array.IndexOf(ReactionIds, body);
                    if (index >= 0) body = ReactionNames[index];
                }
                string seat = (string)message["seat"]; string me = (string)game.State?["you"]; long messageId = (long)message["id"];
                var name = Label(chatBody, (string)message["name"], -35, 155 - i * 68, 355, 23, 17, gold, TextAnchor.MiddleLeft, false);
                // Rich text is turned off so names and messages show literally, and the name is
                // made clickable for the player menu.
                name.supportRichText = false; name.raycastTarget = true;
                // The local player's own messages get neither the player menu nor the mute button.
                if (seat != me) {
                    var menu = name.gameObject.AddComponent<Button>(); menu.transition = Selectable.Transition.None;
                    // seat and messageId are per-row locals, so each listener captures its own
                    // row's values.
                    menu.onClick.AddListener(() => OpenPlayerMenu(seat, messageId));
                }
                Label(chatBody, body, 0, 125 - i * 68, 430, 43, 19, white, TextAnchor.MiddleLeft, false).supportRichText = false;
                if (seat != me)
                    Button(chatBody, "DIAM", 188, 155 - i * 68, 60, 24, () => { mutedChat.Add(seat); RefreshChat(); DrawReactions(); });
            }
        }

        /// <summary>
        /// Bots and seats missing from the state get no menu.
        /// </summary>
        void OpenPlayerMenu(string seatId, long messageId) {
            var player = game.State?["seats"]?.FirstOrDefault(s => (string)s["id"] == seatId);
            if (player == null || (bool?)player["bot"] == true) return;
            // The blocked flag is read once, so the button sends block or unblock based on the
            // state when the menu opened.
            string name = (string)player["name"] ?? "Pemain"; bool isBlocked = blockedSeats.Contains(seatId);
            var t = Modal(name);
            Label(t, "Pilih tindakan untuk pemain ini.", 0, 180, 810, 40, 21, muted, TextAnchor.MiddleCenter, false);
            Button(t, "LAPORKAN", 0, 100, 810, 55, () => { Destroy(modal.gameObject); OpenReportMenu(seatId, messageId, name); });
            Button(t, isBlocked ? "BUKA BLOKIR" : "BLOKIR", 0, 30, 810, 55, () => { Destroy(modal.gameObject);
                SocialAction(new JObject{["op"] = isBlocked ? "chat-unblock" : "chat-block", ["target"] = seatId}); });
            Button(t, "BATAL", 0, -60, 810, 55, () => Destroy(modal.gameObject));
        }

        /// <summary>
        /// The chosen reason, the block toggle and the note are locals captured by the button
        /// closures, so they last only as long as this modal.
        /// </summary>
        void OpenReportMenu(string seatId, long messageId, string name) {
            var t = Modal("Laporkan " + name);
            Label(t, "Pilih alasan:", 0, 195, 810, 35, 21, muted, TextAnchor.MiddleCenter, false);
            int selectedReason = -1;
            Text selectedLabel = null;
            for (int i = 0; i < ReportReasons.Length; i++) {
                int idx = i;
                // Three reasons per row, 270 px apart. selectedLabel is created after these
                // buttons, but the closure reads it at click time, when it is already assigned.
                Button(t, ReportLabels[i], (i % 3 - 1) * 270, 130 - i / 3 * 55, 250, 48,
                    () => { selectedReason = idx; if (selectedLabel) selectedLabel.text = "Alasan: " + ReportLabels[idx]; });
            }
            selectedLabel = Label(t, "Alasan: (pilih di atas)", 0, 50, 810, 30, 19, gold, TextAnchor.MiddleCenter, false);
            Label(t, "Catatan (opsional):", 0, 10, 810, 30, 18, muted, TextAnchor.MiddleLeft, false);
            var noteInput = Input(t, "", "Jelaskan lebih lanjut...", 0, -30, 810, _ => { });
            noteInput.characterLimit = 300;
            var blockToggle = Label(t, "☐ Blokir juga pemain ini", 0, -80, 810, 35, 20, white, TextAnchor.MiddleCenter, false);
            bool alsoBlock = false;
            blockToggle.raycastTarget = true; var tog = blockToggle.gameObject.AddComponent<Button>(); tog.transition = Selectable.Transition.None;
            tog.onClick.AddListener(() => { alsoBlock = !alsoBlock; blockToggle.text = (alsoBlock ? "☑" : "☐") + " Blokir juga pemain ini"; });
            Button(t, "KIRIM LAPORAN", 0, -150, 810, 55, () => {
                // Sending without a reason shows an error and keeps the modal open.
                if (selectedReason < 0) { ShowError("Pilih alasan terlebih dahulu."); return; }
                Destroy(modal.gameObject);
                var q = new JObject{["op"] = "chat-report", ["target"] = seatId, ["reason"] = ReportReasons[selectedReason],
                    ["block"] = alsoBlock};
                // The note is trimmed and left out entirely when blank.
                if (!string.IsNullOrWhiteSpace(noteInput.text)) q["note"] = noteInput.text.Trim();
                // The message id is attached only when positive, which ties the report to the chat
                // row it came from.
                if (messageId > 0) q["messageId"] = messageId;
                SocialAction(q); }, true);
            Button(t, "BATAL", 0, -220, 810, 55, () => Destroy(modal.gameObject));
        }

        /// <summary>
        /// Removes every reaction badge, then recreates one for each unexpired, unmuted reaction
        /// below its seat avatar.
        /// </summary>
        void DrawReactions() {
            if (!content) return;
            foreach (Transform child in content) if (child.name.StartsWith("Reaction ")) Destroy(child.gameObject);
            foreach (var reaction in reactions)
                if (!mutedChat.Contains(reaction.Key) && reaction.Value.until >= Time.unscaledTime) {
                    var avatar = content.Find("Seat avatar " + reaction.Key) as RectTransform;
                    // A reaction whose seat has no avatar on screen is skipped.
                    if (!avatar) continue;
                    var b = Box(content, 0, 0, 145, 43, new Color(.94f,.56f,.18f));
                    b.rectTransform.name = "Reaction " + reaction.Key;
                    b.rectTransform.anchoredPosition = avatar.anchoredPosition + new Vector2(0, -76);
                    Label(b.rectTransform, reaction.Value.label, 0, 0, 137, 38, 20, white, TextAnchor.MiddleCenter);
                    // Clicks pass through the badge to whatever lies beneath it.
                    b.raycastTarget = false;
                }
        }

        /// <summary>
        /// Any wind other than E, S or W, including null, gives PEI.
        /// </summary>
        string WindSound(string w) { return w=="E" ? "TUNG" : (w=="S" ? "NAN" : (w=="W" ? "SHI" : "PEI")); }

        /// <summary>
        /// Exceptions are logged rather than thrown, so malformed preparation data leaves the
        /// screen partly drawn without breaking the caller.
        /// </summary>
        void Preparation() {
            try {
            var state = game.State; if (state == null) return;
            var prep = state["preparation"]; if (prep == null || prep.Type == JTokenType.Null) return;
            bool atWall = (string)prep["phase"] == "rolling";
            Label(content, Lang.Get("PREP_TITLE") + "  /  " + Lang.Get("HAND_FMT", prep["handNumber"] ?? 1), 0, 404, 1200, 44, 23, gold, TextAnchor.MiddleCenter, false);
            Button(content, Lang.BTN_BACK, -805, 405, 160, 46, () => {
                // Offline games leave at once; online games ask for confirmation first.
                if (!game.Online) game.Leave();
                else ConfirmLeave(); });
            var order = prep["order"].Select(v => v.ToString()).ToArray();
            int me = Array.IndexOf(order, (string)state["you"]);
            // No round scores exist yet, so every seat in the preparation order is drawn with a
            // score of 0.
            var zeroScores = new JObject();
            foreach (var id in order) zeroScores[id] = 0;
            DrawRoundPlayers(state, new JObject {["scores"] = zeroScores}, null, order, me);

            if (!atWall) {
                Label(content, Lang.Get("PREP_WIND_DONE"), 0, -304, 1050, 42, 24, gold, TextAnchor.MiddleCenter);
                Label(content, Lang.Get("PREP_PRESS_MACHINE"), 0, -352, 1050, 45, 23, white, TextAnchor.MiddleCenter, false);
                // Only the room owner gets the start button; everyone else sees a waiting line.
                if (((bool?)state["isOwner"]) == true)
                    Button(content, Lang.Get("PREP_START_MACHINE"), 0, -180, 280, 65, game.RollOpening, true);
                else Label(content, Lang.Get("PREP_WAITING"), 0, -405, 1050, 40, 22, gold, TextAnchor.MiddleCenter, false);
            } else {
                var callout = Label(content, "", 0, -329, 1080, 52, 27, white, TextAnchor.MiddleCenter).gameObject.AddComponent<MachineStageLabel>();
                // The callout takes its end time, the East seat's name, the second player's wind
                // sound and the wall count from the preparation data.
                callout.End = (long)prep["until"];
                callout.First = Name((string)state["seats"].First(seat => (string)seat["wind"] == "E")["id"]);
                callout.Second = WindSound((string)state["seats"].First(seat => (string)seat["id"] == (string)prep["wall"]["secondPlayerId"])["wind"]);
                callout.Count = (int)prep["wall"]["count"];
                // Dice values are set only once the first roll exists; the second roll is read in
                // the same step.
                if (prep["wall"]?["first"] != null) { callout.Dice1 = new[] {(int)prep["wall"]["first"][0], (int)prep["wall"]["first"][1]}; callout.Dice2 = new[] {(int)prep["wall"]["second"][0], (int)prep["wall"]["second"][1]}; }
                Label(content, "Mesin menyiapkan tile · Timer giliran dimulai setelah pembagian selesai.", 0, -390, 1100, 42, 21, muted, TextAnchor.MiddleCenter, false);
                DrawWallLabels();
            }
            } catch(Exception exception) { Debug.LogError("Preparation: " + exception); }
        }

        /// <summary>
        /// Draws a die face as a 3x3 grid of dots, 20 px apart and stored row by row at index
        /// row*3+col, then gives the value and reveal time to LorvevanDie.
        /// </summary>
        void Die(Transform p, int value, float x, float y, long reveal) {

            var box = Box(p, x, y, 74, 74, new Color(.97f,.94f,.86f));
            var die = box.gameObject.AddComponent<LorvevanDie>(); die.Value = value; die.RevealAt = reveal;
            die.Dots = new Image[9];
            for (int row = 0; row < 3; row++)
                for (int col = 0; col < 3; col++)
                    die.Dots[row*3+col] = Box(box.transform, (col-1)*20, (1-row)*20, 10, 10, new Color(.22f,.08f,.4f));
        }

        /// <summary>
        /// Rebuilds the guide only when it is open in advice mode, and only if the state has
        /// advice.
        /// </summary>
        void DrawAdvice() {
            var advice = game.State?["advice"]; if (advice == null) return;
            if (guidePanel && guideAdvice) BuildGuide(true);
        }

        /// <summary>
        /// Shows the remaining wall count and tags the head and tail wall slots. Positions are
        /// computed relative to the local seat, and a missing slot is skipped.
        /// </summary>
        void DrawWallLabels() {
            var state = game.State; var layout = state?["wallLayout"]; if (layout == null || layout.Type == JTokenType.Null) return;
            var round = state["match"]["currentRound"]; var order = round["playerOrder"].Select(v => v.ToString()).ToArray();
            int me = Array.IndexOf(order, (string)state["you"]);

            Label(content, "DINDING · " + layout["remainingSlots"].Count() + " TILE", -805, -239, 280, 18, 14, muted, TextAnchor.MiddleCenter, false);
            foreach (string which in new[] {"headSlot", "tailSlot"}) {
                if (layout[which] == null || layout[which].Type == JTokenType.Null) continue;
                bool head = which == "headSlot";
                var tag = Label(content, head?"KEPALA":"BUNTUT", 0,0,115,27,16,head?new Color(.5f,1,.82f):new Color(1,.7f,.3f), TextAnchor.MiddleCenter).gameObject.AddComponent<LorvevanWorldLabel>();
                tag.Camera = table.Camera; tag.Parent = content; tag.Target = table.WallPosition((int)layout[which], me) + Vector3.up * .52f;
                // The head tag sits left and lower, the tail tag right and higher, so the two tags
                // stay apart when the slots are close.
                tag.Offset = new Vector2(head? -45 : 45, head? 10 : 33);
            }
        }

        /// <summary>
        /// Closes the guide if it is open; otherwise sets guideAdvice and builds the guide.
        /// </summary>
        void ToggleGuide(bool advice) {
            if (guidePanel) { Destroy(guidePanel.gameObject); return; }
            guideAdvice = true; BuildGuide(false);
        }
    }
}
