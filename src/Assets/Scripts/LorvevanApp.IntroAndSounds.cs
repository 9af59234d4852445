/*
 * Tracks UI presses, places the dealing overlay over the 3D table each frame, plays sounds and
 * queued voice calls from changes between game states, runs the two-stage studio intro, routes
 * menus, draws opponents' public melds and flowers, and resumes sign-in actions. ObserveSounds
 * keeps the last state it saw in lastSoundState and reacts only to differences within one hand.
 * The intro coroutines check IntroActive after each fade, so EndIntro from the skip button can
 * stop them at any point. Coroutines delay both the UI release and the profile panel reopening by
 * one frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SelvoTec
{
    public partial class LorvevanApp : MonoBehaviour
    {
        public void HoldUI()
        {
            uiPressed = true;
            game.InteractionHeld = true;
        }

        public void ReleaseUI()
        {
            // The release waits one frame, so uiPressed and InteractionHeld stay set for the rest
            // of the frame in which the press ended.
            StartCoroutine(ReleaseNextFrame());
        }

        IEnumerator ReleaseNextFrame()
        {
            yield return null;
            uiPressed = false;
            // After the delay, interaction stays held only while a drag is still in progress, and
            // a render marked pending is run once the press is cleared.
            game.InteractionHeld = dragging;
            if (renderPending) Render();
        }

        void DealingUpdate()
        {
            // Runs every frame during dealing and moves canvas elements onto world points through
            // ProjWorld, so the overlay follows camera movement; only active elements are moved.
            if (!DealingActive || !dealingRoot || !table.Camera) return;
            for (int seat = 0; seat < 4; seat++)
            {
                Vector2 position = ProjWorld(SeatWorld(seat));
                if (dealingSeatRects[seat] && dealingSeatRects[seat].gameObject.activeSelf)
                    dealingSeatRects[seat].anchoredPosition = position;
                if (dealingWindHud[seat] && dealingWindHud[seat].gameObject.activeSelf)
                {
                    // Known wind tile positions take priority; otherwise the wind box is offset
                    // from the seat point: seat 0 goes 42 px down, seat 2 goes 42 px up, seat 1
                    // goes 25 px right and seat 3 goes 25 px left.
                    if (windTilePos != null)
                    {
                        var screen = ProjWorld(windTilePos[seat] + Vector3.up * 0.6f);
                        dealingWindHud[seat].rectTransform.anchoredPosition = screen;
                    }
                    else
                    {
                        var box = dealingWindHud[seat].rectTransform;
                        box.anchoredPosition = position + new Vector2(0f, seat == 0 ? -42 : seat == 2 ? 42 : 0f)
                            + new Vector2(seat == 1 ? 25 : seat == 3 ? -25 : 0f, 0f);
                    }
                }
                if (dealingCountTexts[seat] && dealingCountTexts[seat].gameObject.activeSelf)
                {
                    var box = dealingCountTexts[seat].rectTransform;
                    // Seats 0 and 3 put the count 32 px above the seat point, and seats 1 and 2
                    // put it 32 px below.
                    box.anchoredPosition = position + new Vector2(0f, seat == 0 ? 32 : seat == 2 ? -32 : seat == 3 ? 32 : -32);
                }
            }
            if (dealingDiceRect && dealingDiceBtn.gameObject.activeSelf)
                dealingDiceRect.anchoredPosition = ProjWorld(new Vector3(0f, table.SurfaceY + 0.6f, 0f));
            // The wall button follows the stack at the dealing head; it is placed at column stack
            // * 2 on level 0.
            if (dealingWallRect && dealingWallBtn.gameObject.activeSelf && dealingWallOrder != null && dealingHead < dealingWallOrder.Count)
            {
                int stack = dealingWallOrder[dealingHead];
                dealingWallRect.anchoredPosition = ProjWorld(table.WallPosition(stack * 2, 0) + Vector3.up * 0.3f);
            }
            if (dealingArrow && dealingArrow.gameObject.activeSelf && dealingWallOrder != null && dealingHead < dealingWallOrder.Count)
            {
                // The arrow moves only while no wall slots have been removed. It bobs between 17
                // and 33 px above the stack, with a period of about 1.57 s, and uses unscaled time
                // so it keeps moving when timeScale is 0.
                if (dealingRemovedSlots == null || dealingRemovedSlots.Count == 0)
                {
                    int nextStack = dealingWallOrder[dealingHead];
                    Vector2 position = ProjWorld(table.WallPosition(nextStack * 2, 0) + Vector3.up * 0.5f);
                    dealingArrow.anchoredPosition = position + new Vector2(0f, 25f + Mathf.Sin(Time.unscaledTime * 4f) * 8f);
                }
            }
        }

        /// <summary>
        /// The AudioSource is created on first use, and a clip missing from Resources/Audio plays
        /// nothing.
        /// </summary>
        void Effect(string name)
        { if (!sound) return; if (!effects) effects = gameObject.AddComponent<AudioSource>(); var c = Resources.Load<AudioClip>("Audio/" + name); if (c) effects.PlayOneShot(c, .6f); }
        /// <summary>
        /// Voice calls are queued, and the speaking flag allows only one draining coroutine, so
        /// calls never overlap.
        /// </summary>
        void Say(string name)
        { if (!sound) return; var c = Resources.Load<AudioClip>("Audio/" + name); if (c) calls.Enqueue(c); if (!speaking) StartCoroutine(SpeakCalls()); }
        IEnumerator SpeakCalls()
        {
            speaking = true; if (!voices) voices = gameObject.AddComponent<AudioSource>();
            // Each call waits its own length plus 0.04 s. If sound is turned off partway through,
            // the remaining calls are dequeued without playing or waiting.
            while (calls.Count > 0) { var c = calls.Dequeue(); if (sound) { voices.PlayOneShot(c, .85f); yield return new WaitForSecondsRealtime(c.length + .04f); } }
            speaking = false;
        }
        void ObserveSounds(JObject state)
        {
            // The new state is stored before any early return, so the next call always compares
            // against this state.
            var old = lastSoundState; lastSoundState = state;
            var match = state?["match"] as JObject; if (match == null) return;
            var previous = old?["match"] as JObject;
            // The first state, or the first state of a new hand, gives no sounds; only changes
            // within the same hand are announced.
            if (previous == null || (int?)match["handNumber"] != (int?)previous["handNumber"]) return;
            var current = match["currentRound"]; var prior = previous["currentRound"];
            var order = current["playerOrder"].Select(v => v.ToString()).ToArray();
            string me = (string)state["you"]; int my = Array.IndexOf(order, me);
            var win = current["winResult"] as JObject;
            if (win != null && !(prior["winResult"] is JObject))
            {
                Effect("TileClack"); AnnounceAction("win");
                string id = (string)win["winnerId"];
                // Seat relative to player
                int rel = (Array.IndexOf(order, id) - my + 4) % 4;
                table.CharacterReactBySeat(rel, "win");
                return;
            }
            // Each meld added since the previous state is announced. A player with no meld list in
            // the prior state is skipped. This loop does not return, so a discard in the same
            // update is still announced.
            foreach (var meld in ((JObject)current["melds"]).Properties())
            {
                var before = prior["melds"][meld.Name] as JArray; var after = meld.Value as JArray;
                if (before != null && after != null)
                for (int i = before.Count; i < after.Count; i++) {
                    string kind = (string)after[i]["kind"];
                    Effect("TileClack"); AnnounceAction(kind);
                    int rel = (Array.IndexOf(order, meld.Name) - my + 4) % 4;
                    table.CharacterReactBySeat(rel, kind);
                }
            }
            // A discard returns before the hand check, so a discard and a hand change in one
            // update play only the clack.
            if (current["discardPile"].Count() > prior["discardPile"].Count())
            {
                Effect("TileClack"); string face = (string)current["discardPile"].Last()["face"];
                AnnounceTile(face);
                return;
            }
            if (current["ownHand"].Count() > prior["ownHand"].Count()) Effect("TileDeal");
        }
        // Studio intro
        public bool IntroActive { get; private set; }
        void BeginIntro()
        {
            IntroActive = true;
            // introRoot owns every intro object, so destroying it in EndIntro removes both stages
            // and the skip button at once.
            introRoot = Rect("Studio intro", canvasRoot, 0, 0, 1920, 1080);
            introBackground = Box(introRoot, 0, 0, 3000, 1800, Color.white);
            StartCoroutine(IntroSequence());
        }
        IEnumerator IntroSequence()
        {
            IntroPhase = "studio";
            introStage = Rect("ZendeLix studio", introRoot, 0, 0, 1920, 1080);
            Picture(introStage, Resources.Load<Texture2D>("Brand/ZendeLix"), 0, 65, 850, 850);
            Label(introStage, "MEMPERSEMBAHKAN", 0, 250, 850, 40, 18, new Color(.3f, .4f, .4f), TextAnchor.MiddleCenter, false);
            Label(introStage, "imajinasi tanpa batas", 0, -105, 1000, 60, 36, new Color(.1f, .43f, .44f), TextAnchor.MiddleCenter, false);
            var skip = Button(introRoot, "LEWATI INTRO", 790, -450, 220, 48, EndIntro, false);
            yield return IntroFade(introStage, 2.25f);
            // Skipping during the fade has already destroyed introRoot, so the sequence must stop
            // here.
            if (!IntroActive) yield break;
            Destroy(introStage.gameObject);
            IntroPhase = "cast";
            introBackground.color = new Color(.18f, .1f, .36f);
            introStage = Rect("LORVEVAN cast intro", introRoot, 0, 0, 1920, 1080);
            var art = Rect("Cast cinematic", introStage, 0, 0, 1920, 1080).gameObject.AddComponent<RawImage>();
            art.texture = Resources.Load<Texture2D>("MenuArt/Battle"); art.raycastTarget = false; art.gameObject.AddComponent<LorvevanCoverImage>();
            Box(introStage, -670, 0, 580, 1080, new Color(.015f, .055f, .06f, .72f));
            Picture(introStage, Resources.Load<Texture2D>("Brand/Lorvevan"), -660, 225, 430, 150);
            Label(introStage, "MAHJONG", -650, 98, 530, 85, 62, white, TextAnchor.MiddleCenter, true);
            Label(introStage, "PAN · WEN · YUNG", -660, -30, 520, 48, 25, gold, TextAnchor.MiddleCenter, true);
            Label(introStage, "Satu meja. Tiga rival.\nGiliran kamu.", -660, -160, 520, 105, 29, white, TextAnchor.MiddleCenter, false);
            // The cast stage was created after the skip button, so the button is moved back on top
            // to stay visible and clickable.
            skip.transform.SetAsLastSibling();
            yield return IntroFade(introStage, 2.55f);
            if (IntroActive) EndIntro();
        }
        IEnumerator IntroFade(RectTransform stage, float hold)
        {
            var group = stage.gameObject.AddComponent<CanvasGroup>();
            // Each step is capped at 0.05 s so a long frame cannot jump past the fade, and the
            // loop ends early when the intro is skipped.
            for (float t = 0; IntroActive && t < hold; t += Mathf.Min(Time.unscaledDeltaTime, .05f))
            {
                // Fades in over 0.35 s and out over the final 0.28 s; with hold 2.25 and t = 2.1,
                // alpha is 0.15 / 0.28 ≈ 0.54.
                group.alpha = Mathf.Min(Mathf.Clamp01(t / .35f), Mathf.Clamp01((hold - t) / .28f));
                stage.localScale = Vector3.one * Mathf.Lerp(.97f, 1f, Mathf.Clamp01(t / .7f));
                yield return null;
            }
        }
        void EndIntro()
        {
            // The guard makes a second call harmless, whether from the skip button or the end of
            // the sequence.
            if (!IntroActive) return;
            IntroActive = false; IntroPhase = "ready";
            if (introRoot) Destroy(introRoot.gameObject);
            // Clearing playSetup makes the play setup screen no longer a reason for Menu to open
            // it.
            playSetup = false;
            Render();
        }
        /// <summary>
        /// Routing order is mode select first, then play setup, then the title screen.
        /// </summary>
        void Menu() { renderedVersion = -100; table.SetZoom(false); table.Preview(); if (modeSelectFor > 0) { ModeSelectMenu(); return; } if (playSetup) { PlaySetup(); return; } TitleScreen(); }
        void TitleScreen() { IllustratedMenu(false); }
        void OptionsHub()
        {
            var backdrop = Modal("OPSI");
            Label(backdrop, "Atur permainan sebelum mengambil tempat di meja.", 0, 193, 810, 52, 24, muted, TextAnchor.MiddleCenter, false);
            Button(backdrop, "MODE & KESULITAN", 0, 93, 760, 68, () => MatchOptions(), true);
            Button(backdrop, "MUSIK & EFEK SUARA", 0, 5, 760, 68, () => AudioSettings(), false);
            // The fullscreen toggle is offered only on non-mobile platforms.
            if (!Application.isMobilePlatform) Button(backdrop, "LAYAR PENUH / JENDELA", 0, -83, 760, 62, DisplaySettings.Toggle, false);
            Button(backdrop, Lang.BTN_BACK, 0, -225, 760, 62, () => Destroy(modal.gameObject), false);
        }
        void PublicFace(Transform parent, string face, float x, float y, float w, float h, bool hidden, string id)
        { var card = FaceCard(parent, face, x, y, w, h, hidden); card.name = id; foreach (var graphic in parent.GetComponentsInChildren<Graphic>()) graphic.raycastTarget = false; }

        void DrawOpponentTiles()
        {
            var state = game.State; var round = state["match"]["currentRound"];
            var order = round["playerOrder"].Select(v => v.ToString()).ToArray(); int me = Array.IndexOf(order, (string)state["you"]);
            // Steps 1 to 3 are the following seats in playerOrder: step 1 is drawn on the right (x
            // 805), step 2 across at the top, and step 3 on the left (x -805).
            for (int step = 1; step < 4; step++)
            {
                string player = order[(me + step) % 4];
                var melds = round["melds"][player].ToArray();
                var flowers = (state["flowersByPlayer"]?[player] as JArray)?.ToArray() ?? new JToken[0];
                bool across = step == 2;
                float x = step == 1 ? 805 : step == 3 ? -805 : 0, w = across ? 840 : 280, h = across ? 154 : 340;
                // An empty seat shrinks to a single line; the panel is then centred at y - h/2, so
                // its top edge stays at y.
                if (melds.Length == 0 && flowers.Length == 0) h = across ? 47 : 64;
                float y = across ? 259 : 230;
                var panel = Box(content, x, y - h / 2f, w, h, SeatColor(step)).rectTransform;
                panel.name = "Public tiles " + player; panel.gameObject.AddComponent<CanvasGroup>().blocksRaycasts = false;
                if (melds.Length == 0 && flowers.Length == 0) Label(panel, "Belum ada kombinasi / bunga", 0, 0, w - 14, 40, 15, muted, TextAnchor.MiddleCenter, false);
                else if (across)
                {
                    // Each meld takes count * 46 + 20 px; for two pungs that is 2 * 158 = 316, so
                    // gx starts at -158 to centre the row.
                    float melded = melds.Sum(m => (m["tiles"]?.Count() ?? 4) * 46 + 20);
                    float gx = -melded / 2;
                    foreach (var meld in melds)
                    {
                        var tiles = meld["tiles"] as JArray; int count = tiles?.Count ?? 4;
                        string kind = (string)meld["kind"];
                        Label(panel, kind == "pung" ? "PONG" : kind == "chow" ? "CHOW" : tiles == null ? "KONG TERTUTUP" : "KONG", gx + (count * 46 - 4) / 2, h / 2 - 14, count * 46, 23, 13, gold, TextAnchor.MiddleCenter, true);
                        // A concealed kong has no tile list, so it shows four hidden "E"
                        // placeholder faces. The meld's x offset is part of each card name to keep
                        // the names distinct.
                        for (int i = 0; i < count; i++) PublicFace(panel, tiles != null ? (string)tiles[i]["face"] : "E", gx + i * 46 + 21, h / 2 - 53, 42, 58, tiles == null, "PublicFace:" + player + ":" + gx + ":" + i);
                        gx += count * 46 + 20;
                    }
                    if (melds.Length == 0) Label(panel, "Belum ada kombinasi terbuka", 0, 31, w - 30, 36, 16, muted, TextAnchor.MiddleCenter, false);
                    Label(panel, "BUNGA", -367, -44, 88, 25, 13, gold, TextAnchor.MiddleLeft, true);
                    for (int i = 0; i < flowers.Length; i++) { string face = (string)flowers[i]["face"]; PublicFace(panel, face, -281 + i * 58, -44, 44, 60, false, "PublicFlower:" + player + ":" + i); Label(panel, FlowerRank(face).ToString(), -252 + i * 58, -44, 18, 23, 14, muted, TextAnchor.MiddleCenter, false); }
                    if (flowers.Length == 0) Label(panel, "—", -290, -44, 80, 25, 17, muted, TextAnchor.MiddleLeft, false);
                }
                else
                {
                    // A small seat needs flowers and every meld, including two concealed kongs, without extending into the pond.
                    float flowerPlate = flowers.Length != 0 ? 98 : 30;
                    // Melds share the space left above the flower plate. With h 340 and flowers
                    // present, meldArea is 227; four melds give each = 56.75, tiles 48.75 high and
                    // about 34.1 wide.
                    float meldArea = h - flowerPlate - 15, each = Mathf.Min(83, meldArea / Math.Max(1, melds.Length));
                    if (melds.Length == 0) Label(panel, "Belum ada kombinasi terbuka", 0, h / 2 - 48, 260, 56, 16, muted, TextAnchor.MiddleCenter, false);
                    for (int r = 0; r < melds.Length; r++)
                    {
                        var meld = melds[r]; var tiles = meld["tiles"] as JArray; int count = tiles?.Count ?? 4;
                        float tileHeight = Mathf.Min(76, each - 8), tileWidth = tileHeight / 1.43f, rowY = h / 2 - 10 - each * (r + .5f);
                        string kind = (string)meld["kind"];
                        Label(panel, kind == "pung" ? "PONG" : kind == "chow" ? "CHOW" : tiles == null ? "KONG\nTUTUP" : "KONG", -103, rowY, 55, 42, 13, gold, TextAnchor.MiddleCenter, true);
                        for (int i = 0; i < count; i++) PublicFace(panel, tiles != null ? (string)tiles[i]["face"] : "E", -57 + i * (tileWidth + 3), rowY, tileWidth, tileHeight, tiles == null, "PublicFace:" + player + ":" + r + ":" + i);
                    }
                    Label(panel, "BUNGA", 0, -h / 2 + flowerPlate - 11, 260, 22, 13, gold, TextAnchor.MiddleCenter, true);
                    if (flowers.Length == 0) Label(panel, "—", 0, -h / 2 + 10, 260, 22, 16, muted, TextAnchor.MiddleCenter, false);
                    // Flower size shrinks so the whole row fits in 250 px: eight flowers give
                    // min(43, 31.25 - 3) = 28.25. fx then centres the row on 0.
                    float flowerSize = Mathf.Min(43, 250f / Math.Max(1, flowers.Length) - 3);
                    for (int i = 0; i < flowers.Length; i++)
                    {
                        string face = (string)flowers[i]["face"]; float fx = (i - (flowers.Length - 1) / 2f) * (flowerSize + 3);
                        PublicFace(panel, face, fx, -h / 2 + 33, flowerSize, flowerSize * 1.43f, false, "PublicFlower:" + player + ":" + i); Label(panel, FlowerRank(face).ToString(), fx, -h / 2 + 4, flowerSize, 18, 12, muted, TextAnchor.MiddleCenter, false);
                    }
                }
            }
        }

        void Picture(Transform parent, Texture texture, float x, float y, float width, float height)
        {
            // A missing texture adds no element at all.
            if (!texture) return;
            var box = Rect("Portrait", parent, x, y, width, height);
            var image = box.gameObject.AddComponent<RawImage>(); image.texture = texture; image.raycastTarget = false;
        }

        Texture SeatPortrait(JToken seat, bool own)
        {
            // Bots load a portrait by name. The local player's profile texture is requested with
            // null, and other humans use their avatar, or "PAN" when they have none.
            if ((bool)seat["bot"]) return Resources.Load<Texture2D>("Portraits/" + (string)seat["name"]);
            if (own) return profile.Texture(null);
            return profile.Texture((string)seat["avatar"] ?? "PAN");
        }

        void ProfileChanged()
        {
            // The display name prefers the nickname and falls back to the username.
            playerName = !string.IsNullOrEmpty(profile.Nickname) ? profile.Nickname : profile.Username;
            if (profile.SignedIn && pendingLogin != PendingLogin.None)
            {
                var action = pendingLogin;
                // The pending action is cleared before it runs, so a later profile change cannot
                // repeat the create or join.
                pendingLogin = PendingLogin.None;
                if (modal) Destroy(modal.gameObject);
                Render();
                if (action == PendingLogin.CreateOnline)
                    game.Create(CleanName(), true);
                else if (action == PendingLogin.JoinOnline)
                {
                    // Joining needs a room code; without one, an error is shown and the online
                    // menu is reopened.
                    if (!string.IsNullOrWhiteSpace(roomCode)) game.Join(CleanName(), roomCode);
                    else { ShowError("Isi kode meja dari teman."); OnlineMenu(); }
                }
                return;
            }
            Render();
            // If a modal is still open after Render, the profile panel is rebuilt on the next
            // frame.
            if (modal) StartCoroutine(DeferredProfilePanel());
        }

        IEnumerator DeferredProfilePanel()
        {
            yield return null;
            // The modal is checked again because it may have closed during the wait.
            if (modal) ProfilePanel();
        }

        void ProfileError(string message)
        {
            // An open profile status label shows the message in place; without one, it falls back
            // to the general error display.
            if (profileStatus) profileStatus.text = message;
            else ShowError(message);
        }
    }
}
