/*
 * Drives the in-match HUD and the scripted tutorial for the table scene. BuildGuide rebuilds a
 * scrolling advice panel from the game's JSON state. DrawRoundPlayers, DrawPhysicalHandInput and
 * DrawFlowerOwners lay UI over the table: seat avatars with wind and points, touch targets over
 * the 3D hand tiles, and floating flower labels. GameSettings opens the options modal, which can
 * launch the tutorial. The tutorial coroutine loads prepared states and gates each player action
 * through TutorialAllows, which is installed on the game service. It then waits on
 * TutorialCompletedAction before it advances TutorialStep, and ExitTutorial clears all of that
 * shared state.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using UnityEngine.EventSystems;

namespace SelvoTec
{
public partial class LorvevanApp : MonoBehaviour
{
    /// <summary>
    /// Rebuilds the whole advice panel from scratch on every call. When preserve is true, the panel
    /// keeps the reader's scroll position across the rebuild.
    /// </summary>
    void BuildGuide(bool preserve)
    {
        // A normalized position of 1 is the top of the list, so a fresh panel, or one with no
        // previous ScrollRect, opens scrolled to the top.
        float oldPosition = preserve && guideScroll ? guideScroll.verticalNormalizedPosition : 1;
        if (guidePanel) Destroy(guidePanel.gameObject);
        guideAdvice = true;
        guidePanel = Rect("Usulan kanan", canvasRoot, 705, 100, 440, 650);
        Box(guidePanel, 0, 0, 440, 650, new Color(.075f, .035f, .13f, guideOpacity));
        Label(guidePanel, "USULAN FORMASI", -25, 286, 350, 48, 25, gold, TextAnchor.MiddleCenter, true);
        Button(guidePanel, "X", 182f, 290, 48, 44, () => Destroy(guidePanel.gameObject));
        // Toggles the opacity between 0.97 and 0.76, with 0.8 as the threshold that decides the
        // label. It rebuilds with preserve set to true so the list does not jump back to the top.
        Button(guidePanel, guideOpacity > 0.8f ? "LEBIH TRANSPARAN" : "LEBIH JELAS", 0, 235, 394, 44, () => { guideOpacity = guideOpacity > 0.8f ? 0.76f : 0.97f; BuildGuide(true); });
        RectTransform viewport = Rect("Area geser", guidePanel, 0, -39, 414, 490);
        // RectMask2D clips the content to the viewport. The nearly invisible Image gives the
        // viewport a graphic, so pointer drags over empty space still reach the ScrollRect.
        viewport.gameObject.AddComponent<RectMask2D>();
        viewport.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, .01f);
        guideScroll = viewport.gameObject.AddComponent<ScrollRect>();
        guideScroll.viewport = viewport;
        guideScroll.horizontal = false;
        guideScroll.vertical = true;
        guideScroll.movementType = ScrollRect.MovementType.Clamped;
        guideScroll.scrollSensitivity = 42;
        // Content is anchored and pivoted at its top-left corner so that its height grows
        // downward. The placeholder height of 1 is replaced once the advice count is known.
        RectTransform content = Rect("Isi usulan", viewport, 0, 0, 400, 1);
        content.anchorMin = content.anchorMax = new Vector2(0, 1);
        content.pivot = new Vector2(0, 1);
        content.anchoredPosition = Vector2.zero;
        guideScroll.content = content;
        JObject state = game.State;
        // Progress is looked up under the local player's id, which is taken from state["you"].
        JToken progress = state?["pointProgress"]?[(string)state["you"]];
        // Both "house" and "joker" modes are point-based and show points against a minimum. Any
        // other mode shows the generic complete-hand text.
        bool house = (string)state["ruleMode"] == "house" || (string)state["ruleMode"] == "joker";
        // The round's minimum falls back to 3 when the match, round or field is absent.
        int need = (int?)state?["match"]?["currentRound"]?["lorvevanMinFan"] ?? 3;
        string points = house ? "POIN BABAK: " + CurrentHandPoints() + " / " + need + "\nNaga terbuka: " + progress?["dragonPoints"] + " · Bunga kursi: " + progress?["seatFlowerPoints"] : "Susun tangan lengkap sesuai mode permainan.";
        Label(content, points, 200, -47, 390, 88, 22, gold, TextAnchor.MiddleCenter, true);
        Label(content, house ? (CurrentHandPoints() >= need ? "Minimum poin cukup. Boleh susunan biasa: 4 kombinasi + 1 pasangan, lalu HU." : "Kumpulkan minimum " + need + " poin, lalu lengkapi 4 kombinasi + 1 pasangan atau tangan khusus.") : "MCR memerlukan 8 fan di luar bunga. Chicken cukup tangan lengkap.", 200, -136, 390, 84, 19, white);
        Label(content, "Bunga dibuka dan diganti otomatis.\nTimur 1 · Selatan 2 · Barat 3 · Utara 4", 200, -211, 390, 65, 18, muted);
        JToken[] advice = (state?["advice"]?.ToArray()) ?? new JToken[0];
        // The height is a 285-unit header plus 235 units per plan, so three plans give 285 + 705 =
        // 990.
        content.sizeDelta = new Vector2(400, 285 + advice.Length * 235);
        for (int i = 0; i < advice.Length; i++)
        {
            JToken plan = advice[i];
            // Each plan block starts 235 units below the previous one, so the third plan (i = 2)
            // starts at -285 - 470 = -755.
            float top = -285 - i * 235;
            // Blocked plans are drawn muted. The unit reads "fan" only in mcr mode and the other
            // label in every other mode.
            Label(content, (string)plan["name"] + " · " + plan["points"] + " " + ((string)state["ruleMode"] == "mcr" ? "fan" : "poin dasar"), 200, top - 15, 390, 34, 23, (bool)plan["blocked"] ? muted : gold, TextAnchor.MiddleLeft, true);
            Label(content, (bool)plan["blocked"] ? "Tidak tersedia" : plan["need"] + " " + (string)plan["metric"], 200, top - 48, 390, 30, 18, white, TextAnchor.MiddleLeft);
            Label(content, (string)plan["detail"], 200, top - 98, 390, 78, 19, muted, TextAnchor.MiddleLeft);
            JToken[] missing = plan["missing"].ToArray();
            for (int t = 0; t < missing.Length; t++)
            {
                // Missing tiles step right 43 units from x = 24, so the fourth tile (t = 3) sits
                // at 24 + 129 = 153. The unseen count is drawn below each tile.
                float left = 24 + t * 43;
                FaceCard(content, (string)missing[t]["face"], left, top - 167, 36, 53);
                Label(content, missing[t]["unseen"].ToString(), left, top - 207, 39, 23, 15, muted);
            }
        }
        Label(guidePanel, "Usulan bukan jaminan HU. Angka tile = belum terlihat.", 0, -300, 410, 34, 15, muted);
        // Re-anchors every child to the content's top-left corner, so the coordinates passed above
        // are measured from there.
        foreach (RectTransform child in content) { child.anchorMin = child.anchorMax = new Vector2(0, 1); }
        // Forces a layout pass so the ScrollRect sees the new content height before the saved
        // position is restored.
        Canvas.ForceUpdateCanvases();
        guideScroll.verticalNormalizedPosition = oldPosition;
        guidePanel.SetAsLastSibling();
    }

    /// <summary>
    /// Builds the circle sprite once and caches it in circle, so later calls share one texture.
    /// </summary>
    Sprite CircleSprite()
    {
        if (circle) return circle;
        Texture2D texture = new Texture2D(128, 128, TextureFormat.RGBA32, false);
        for (int y = 0; y < 128; y++)
            for (int x = 0; x < 128; x++)
            {
                // Alpha is 64 minus the distance from the texture centre, clamped to 0 to 1, which
                // gives roughly a one-pixel soft edge. A pixel at distance 63.6 gets alpha 0.4,
                // and anything past 64 gets 0.
                float distance = Vector2.Distance(new Vector2(x + .5f, y + .5f), Vector2.one * 64);
                texture.SetPixel(x, y, new Color(1, 1, 1, Mathf.Clamp01(64 - distance)));
            }
        texture.Apply();
        circle = Sprite.Create(texture, new Rect(0, 0, 128, 128), Vector2.one * .5f);
        return circle;
    }

    /// <summary>
    /// A centred label with a dark shadow offset 1 right and 2 down so it stays readable over the
    /// 3D table.
    /// </summary>
    Text HudText(Transform p, string value, float x, float y, float w, float h, int size)
    {
        Text t = Label(p, value, x, y, w, h, size, white, TextAnchor.MiddleCenter, true);
        Shadow s = t.gameObject.AddComponent<Shadow>();
        s.effectColor = new Color(.035f, .06f, .13f, .92f);
        s.effectDistance = new Vector2(1, -2);
        return t;
    }

    /// <summary>
    /// Draws one avatar per seat, relative to the local player: rel 0 is the player's own seat,
    /// lower left, then right, top and left. With own = 2, rel 1 draws order[3] and rel 3 draws
    /// order[1].
    /// </summary>
    void DrawRoundPlayers(JObject s, JToken m, JToken r, string[] order, int own)
    {
        windFont = windFont ?? Resources.Load<Font>("Brand/NotoSansCJKsc-Regular");
        for (int rel = 0; rel < 4; rel++)
        {
            string id = order[(own + rel) % 4];
            // LINQ First throws when no seat carries this id, so every id in order must exist in
            // state["seats"].
            JToken seat = s["seats"].First(v => (string)v["id"] == id);
            float x = rel == 0 ? -837f : rel == 1 ? 855f : rel == 2 ? 560f : -855f;
            float y = rel == 0 ? -315f : rel == 2 ? 363f : 125f;
            RectTransform box = Rect("Seat avatar " + id, content, x, y, 170, 245);
            // The 108-unit gold circle frames a 98-unit portrait, leaving a 5-unit ring around it.
            Image frame = Box(box, 0, 0, 108, 108, gold);
            frame.sprite = CircleSprite();
            frame.type = Image.Type.Simple;
            frame.raycastTarget = false;
            RectTransform maskRect = Rect("Circular portrait", box, 0, 0, 98, 98);
            Image avatar = maskRect.gameObject.AddComponent<Image>();
            avatar.sprite = CircleSprite();
            avatar.raycastTarget = false;
            // The Mask clips the portrait to the circle sprite, and showMaskGraphic set to false
            // hides the mask's own white disc.
            maskRect.gameObject.AddComponent<Mask>().showMaskGraphic = false;
            Picture(maskRect, SeatPortrait(seat, id == (string)s["you"]), 0, 0, 98, 98);
            HudText(box, (string)seat["name"], 0, -66, 195, 32, 25);
            string windCode = (string)seat["wind"];
            // Only E, S and W are matched explicitly, so any other code shows the north character.
            string windCharacter = windCode == "E" ? "東" : windCode == "S" ? "南" : windCode == "W" ? "西" : "北";
            Text wind = HudText(box, windCharacter, -49, -100, 46, 62, 30);
            if (windFont) wind.font = windFont;
            wind.verticalOverflow = VerticalWrapMode.Overflow;
            wind.horizontalOverflow = HorizontalWrapMode.Overflow;
            HudText(box, Wind(windCode) + " · " + WindSound(windCode), 28, -100, 130, 34, 15);
            int need = (int?)s["match"]?["currentRound"]?["lorvevanMinFan"] ?? 3;
            string mode = (string)s["ruleMode"];
            bool isHouse = mode == "house" || mode == "joker";
            bool isOwn = id == (string)s["you"];
            // The local player's points are computed from the live hand. Other players' points
            // come from pointProgress and default to 0 when missing.
            int points = isOwn ? CurrentHandPoints() : (int?)s["pointProgress"]?[id]?["points"] ?? 0;
            string statusText = isHouse ? points + "/" + need + " · TOTAL " + m["scores"][id] : "TOTAL " + m["scores"][id];
            HudText(box, statusText, 0, -135, 195, 32, 20);
            if (isHouse && isOwn)
            {
                JToken progress = s["pointProgress"]?[id];
                HudText(box, "Naga: " + ((int?)progress?["dragonPoints"] ?? 0) + "  Bunga: " + ((int?)progress?["seatFlowerPoints"] ?? 0), 0, -160, 195, 22, 14).color = muted;
            }
            DrawPlayerStatsBadge(box, id);
            // TurnSignal is handed the frame and an initially empty caption placed above the
            // avatar.
            TurnSignal signal = box.gameObject.AddComponent<TurnSignal>();
            signal.Service = game; signal.PlayerId = id; signal.PlayerName = (string)seat["name"]; signal.Frame = frame; signal.Caption = HudText(box, "", 0, 67, 160, 27, 18);
        }
    }

    /// <summary>
    /// Lays a UI hit area with a DragTile over each own-hand tile that the table has a physical
    /// transform for. Tiles without one get no touch input.
    /// </summary>
    void DrawPhysicalHandInput(JToken round)
    {
        foreach (JToken tile in round["ownHand"])
        {
            string id = (string)tile["id"], face = (string)tile["face"];
            Transform physicalTile = table.HandTile(id);
            if (physicalTile)
            {
                RectTransform input = Rect("Hand touch " + id, content, 0, 0, 1, 1);
                Image hitArea = input.gameObject.AddComponent<Image>();
                // An empty or null JokerFace means no tile counts as a joker.
                bool joker = !string.IsNullOrEmpty(game.JokerFace) && face == game.JokerFace;
                // The selected tile is tinted orange and a joker face is tinted red. All other hit
                // areas are fully transparent but still catch touches.
                hitArea.color = selected == id ? new Color(.94f, .56f, .18f, .35f) : joker ? new Color(.85f, .25f, .12f, .28f) : Color.clear;
                DragTile drag = input.gameObject.AddComponent<DragTile>();
                drag.Owner = this; drag.TileId = id; drag.Physical = physicalTile; drag.WorldCamera = table.Camera;
            }
        }
        // The discard button appears only while the selected id is still in the hand, so a stale
        // selection left after a claim or discard shows no button.
        if (selected != null && round["ownHand"].Any(t => (string)t["id"] == selected))
            Button(content, "BUANG!", 0, -340, 280, 80, DiscardSelected, true).GetComponentInChildren<Text>().fontSize = 32;
    }

    /// <summary>
    /// Places one world-tracking label per player who holds flowers. Players with a missing or
    /// empty flower list are skipped.
    /// </summary>
    void DrawFlowerOwners(JObject s, string[] order, int own)
    {
        for (int o = 0; o < 4; o++)
        {
            string id = order[(own + o) % 4];
            JArray flowers = s["flowersByPlayer"]?[id] as JArray;
            if (flowers == null || flowers.Count == 0) continue;
            int count = flowers.Count;
            // Anchors the label on the middle flower index (count / 2), so five flowers anchor on
            // index 2.
            Vector3 anchor = table.FlowerPosition(o, count / 2, count);
            Text labelText = HudText(content, "BUNGA " + Name(id), 0, 0, 220, 30, 18);
            LorvevanWorldLabel label = labelText.gameObject.AddComponent<LorvevanWorldLabel>();
            label.Camera = table.Camera;
            label.Parent = content;
            label.Target = anchor + Vector3.up * .25f;
            // The label sits below the flowers for the own seat, above them for the opposite seat,
            // and higher still for the two side seats.
            label.Offset = o == 0 ? new Vector2(0, -38) : o == 2 ? new Vector2(0, 30) : new Vector2(0, 55);
        }
    }
    public bool TutorialActive { get; private set; }

    /// <summary>
    /// Each language button sets the language, re-renders the scene and then reopens this modal, so
    /// its own labels come back in the new language.
    /// </summary>
    void GameSettings()
    {
        RectTransform panel = Modal(Lang.BTN_SETTINGS);
        Label(panel, Lang.LANG_LABEL, 0, 268, 810, 30, 18, gold, TextAnchor.MiddleCenter, false);
        Button(panel, "INDONESIA", -270, 222, 250f, 48, () => { Lang.Set("id"); Render(); GameSettings(); }, Lang.Current == "id");
        Button(panel, "ENGLISH", 0f, 222, 250f, 48, () => { Lang.Set("en"); Render(); GameSettings(); }, Lang.Current == "en");
        Button chinese = Button(panel, "中文", 270, 222, 250f, 48, () => { Lang.Set("zh"); Render(); GameSettings(); }, Lang.Current == "zh");
        if (cjkFont) { Text label = chinese.GetComponentInChildren<Text>(); if (label) label.font = cjkFont; }
        Button(panel, Lang.Get("BTN_PROFILE"), -205, 152, 390, 50, ProfilePanel);
        Button(panel, Lang.BTN_AUDIO, 205, 152, 390, 50, AudioSettings);
        // The display settings button is omitted on mobile and WebGL.
        if (!Application.isMobilePlatform && Application.platform != RuntimePlatform.WebGLPlayer) Button(panel, Lang.BTN_DISPLAY, -205, 85, 390, 50, DisplaySettings.Toggle);
        Button(panel, Lang.BTN_MODE, 205, 85, 390, 50, MatchOptions);
        Label(panel, Lang.Get("CAMERA"), 0, 30, 810, 30, 18, gold, TextAnchor.MiddleCenter, false);
        Button(panel, "↑ " + Lang.Get("CAM_UP"), -270, -15, 155f, 46, () => table.AdjustCamera(.5f, 0));
        Button(panel, "↓ " + Lang.Get("CAM_DOWN"), -105, -15, 155f, 46, () => table.AdjustCamera(-.5f, 0));
        Button(panel, "▲ " + Lang.Get("CAM_TILT_UP"), 65, -15, 165f, 46, () => table.AdjustCamera(0, 3));
        Button(panel, "▼ " + Lang.Get("CAM_TILT_DOWN"), 235, -15, 165f, 46, () => table.AdjustCamera(0, -3));
        Button(panel, "↻ " + Lang.Get("CAM_RESET"), 390, -15, 110f, 46, table.ResetCamera);
        // The tutorial buttons are offered only outside a match, and Leave is offered only inside
        // one.
        if (game.State == null)
        {
            Button(panel, Lang.BTN_TUTORIAL, -205, -85, 390, 50, StartTutorial, true);
            Button(panel, Lang.Get("BTN_DEALING"), 205, -85, 390, 50, StartDealingTutorial);
        }
        Button(panel, Lang.BTN_DONE, 0, -160, 800, 50, () => Destroy(modal.gameObject), true);
        if (game.State != null) Button(panel, Lang.BTN_LEAVE, 0, -220, 800, 45, ConfirmLeave);
        Label(panel, "SELVOTEC · v" + Application.version, 0, -268, 800, 24, 16, muted, TextAnchor.MiddleCenter);
    }

    /// <summary>
    /// Refuses to start while a match exists or the game is busy or awaiting input. Otherwise it
    /// closes overlays, installs TutorialAllows as the game's action filter and runs the sequence.
    /// </summary>
    void StartTutorial()
    {
        if (game.State != null || game.Busy || game.InputPending) return;
        if (modal) Destroy(modal.gameObject);
        if (guidePanel) Destroy(guidePanel.gameObject);
        TutorialActive = true;
        TutorialStep = 0;
        game.TutorialMode = true;
        game.TutorialActionAllowed = TutorialAllows;
        tutorialRoutine = StartCoroutine(TutorialSequence());
    }

    /// <summary>
    /// Discards are allowed only on steps 0, 2 and 4, only for the designated tutorial tile, and
    /// never during a guide or a transition.
    /// </summary>
    bool TutorialCanDiscard(string id) => !Guiding && !tutorialTransition && ((TutorialStep == 0 || TutorialStep == 2 || TutorialStep == 4) && id == tutorialTile);

    /// <summary>
    /// The checks run in order: transitions and open modals block everything, and a guide allows
    /// only the exact guided action. After that, discards go through TutorialCanDiscard, and step 1
    /// allows only a pung claim, step 3 only a chow claim and step 6 only a self-draw.
    /// </summary>
    bool TutorialAllows(JObject action)
    {
        if (tutorialTransition || modal) return false;
        if (Guiding) return guideAction != null && JToken.DeepEquals(action, guideAction);
        string type = (string)action["type"];
        if (type == "discard") return TutorialCanDiscard((string)action["tileId"]);
        if (TutorialStep == 1) return type == "claim-discard" && (string)action["option"]?["kind"] == "pung";
        if (TutorialStep == 3) return type == "claim-discard" && (string)action["option"]?["kind"] == "chow";
        return TutorialStep == 6 && type == "declare-self-draw";
    }

    IEnumerator TutorialLoad(string key)
    {
        // The transition flag makes TutorialAllows and TutorialCanDiscard reject input while the
        // prepared state loads.
        tutorialTransition = true;
        renderedVersion = -100;
        game.LoadTutorial(Resources.Load<TextAsset>("Tutorial/" + key).text);
        while (game.Busy || game.InputPending) yield return null;
        // Waits one extra frame after the game settles before it redraws the tutorial overlay.
        yield return null;
        tutorialTransition = false;
        DrawTutorial();
    }

    /// <summary>
    /// Reports whether the current step's goal is met. It returns false while no round exists or
    /// the game is still busy.
    /// </summary>
    bool TutorialCompletedAction()
    {
        JToken r = game.State?["match"]?["currentRound"];
        if (r == null || game.Busy || game.InputPending) return false;
        // Discard steps complete when the designated tile has left the hand. Claim steps complete
        // as soon as p0 has any meld.
        if (TutorialStep == 0 || TutorialStep == 2 || TutorialStep == 4) return !r["ownHand"].Any(t => (string)t["id"] == tutorialTile);
        if (TutorialStep == 1 || TutorialStep == 3) return r["melds"]["p0"].Any();
        if (TutorialStep == 5) return flowerTouched;
        // Step 6 completes once the match phase is no longer "playing".
        return TutorialStep == 6 && (string)game.State["match"]["phase"] != "playing";
    }

    /// <summary>
    /// Runs steps 0 through 6 in order. Steps 1, 3 and 5 first load a fresh prepared state, with
    /// rule guides before them, and the other steps continue on the previous one.
    /// </summary>
    IEnumerator TutorialSequence()
    {
        yield return TutorialLoad("Head");
        yield return TutorialTableRules();
        for (int step = 0; step < 7; step++)
        {
            TutorialStep = step; flowerTouched = false;
            if (step == 1) yield return TutorialLoad("Pong");
            if (step == 1) yield return RuleGuide("PONG BISA MEMOTONG GILIRAN", "WEN di seberang membuang naga merah. Normalnya giliran YUNG, tetapi kamu boleh PONG karena punya dua naga merah.", "seat", "p2");
            if (step == 3) yield return TutorialLoad("Chow");
            if (step == 3) yield return RuleGuide("CHOW HANYA DARI PEMAIN SEBELUMMU", "YUNG di kiri adalah pemain tepat sebelummu. Hanya buangannya yang boleh kamu CHOW; buangan PAN atau WEN tidak boleh.", "seat", "p3");
            if (step == 5) yield return TutorialFlowerRules();
            if (step == 5) yield return TutorialLoad("Hu");
            Render(); DrawTutorial();
            while (TutorialActive && !TutorialCompletedAction()) yield return null;
            if (!TutorialActive) yield break;
            tutorialTransition = true;
            if (tutorialMarker) tutorialMarker.gameObject.SetActive(false);
            if (tutorialMessage) tutorialMessage.text = step == 5 ? "Betul, ini bunga milikmu. Poin naga + bunga kursi sudah memenuhi minimum HU." : "Bagus! Langkahmu berhasil.";
            // Realtime wait, so the 1.3-second praise pause is unaffected by Time.timeScale. The
            // transition flag blocks input meanwhile.
            yield return new WaitForSecondsRealtime(1.3f);
            tutorialTransition = false;
            if (step == 1) yield return RuleGuide("PRIORITAS KLAIM", "HU lebih dahulu daripada PONG/KONG, lalu CHOW. Klaim hanya buangan terakhir saat jendela klaim masih terbuka.", "meld", "meld:p0:0");
            if (step == 2) yield return RuleGuide("SETELAH MEMOTONG GILIRAN", "Setelah kamu PONG lalu buang, jika tidak ada klaim lain giliran lanjut ke PAN di kananmu. Tidak kembali ke pemain yang terlewati.", "seat", "p1");
        }
        // Step 7 marks the finished tutorial. Clearing the routine reference lets ExitTutorial
        // skip StopCoroutine.
        TutorialStep = 7; DrawTutorial(); tutorialRoutine = null;
    }

    /// <summary>
    /// Does nothing while the game is busy or awaiting input. Otherwise it stops the sequence,
    /// removes the action filter and every tutorial flag, leaves the game and re-renders the menu.
    /// </summary>
    void ExitTutorial(bool practice)
    {
        if (game.Busy || game.InputPending) return;
        if (tutorialRoutine != null) StopCoroutine(tutorialRoutine);
        tutorialRoutine = null;
        Guiding = false;
        TutorialActive = false;
        TutorialStep = -1;
        game.TutorialActionAllowed = null;
        game.TutorialMode = false;
        dragging = false; dropPending = false; game.InteractionHeld = false;
        if (tutorialRoot) Destroy(tutorialRoot.gameObject);
        if (modal) Destroy(modal.gameObject);
        game.Leave(); playSetup = false; menuIndex = 0; Render();
        // With practice set, a new game starts right away under the cleaned player name.
        if (practice) game.Create(CleanName(), false);
    }
}
}
