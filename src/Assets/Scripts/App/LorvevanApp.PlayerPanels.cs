/*
 * Builds the player-facing modal panels: sign-in and profile, a quick-login prompt, an offline
 * avatar picker, an enlarged tile view, a rating panel for the other human players, and a live
 * hand-points tab that opens into a breakdown. Every panel is drawn with the shared helpers
 * (Modal, Label, Button, Picture, Box). Each reads the shared profile and game.State objects and
 * passes account, nickname and avatar actions to profile. The rating panel is rebuilt in full on
 * every tap, and pendingStars and pendingKudos carry the choices between rebuilds. Ratings and
 * kudos are posted as JSON by a coroutine gated on ratingBusy. The points tab flips
 * pointDetailOpen and calls Render to switch between its compact and detailed forms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace SelvoTec
{
    public partial class LorvevanApp : MonoBehaviour
    {
        /// <summary>
        /// Signed-out users get only the login choices and an early return. Signed-in users get
        /// their picture and name, a nickname editor that can be used once, avatar choices and
        /// account buttons.
        /// </summary>
        void ProfilePanel()
        {
            RectTransform r = Modal(profile.SignedIn ? "Profil pemain" : "Akun LORVEVAN");
            if (!profile.SignedIn)
            {
                Label(r, "Satu akun. Langsung main.", 0, 214, 810, 65, 38, white, TextAnchor.MiddleCenter, true);
                Label(r, "Pilih cara yang sama seperti saat mendaftar di LORVEVAN.", 0, 153, 810, 52, 22, muted, TextAnchor.MiddleCenter);
                Button(r, "LANJUT DENGAN GOOGLE", 0, 64, 660, 72, () => profile.BeginSocialLogin("google"), true);
                Button(r, "LANJUT DENGAN FACEBOOK", 0, -27, 660, 72, () => profile.BeginSocialLogin("facebook"));
                Button(r, "MASUK DENGAN EMAIL", 0, -117, 660, 62, profile.BeginLorvevanLogin);
                Button(r, "DAFTAR AKUN LORVEVAN", -123, -198, 414, 52, profile.BeginLorvevanRegistration);
                Button(r, "DP LATIHAN", 223, -198, 213, 52, OfflineAvatarPanel);
                Label(r, "Tidak perlu membuat password baru untuk akun Google/Facebook.", 0, -267, 810, 44, 18, muted, TextAnchor.MiddleCenter);
                // The status line is kept in profileStatus. It starts with a browser-login prompt
                // while profile.Busy is set, and empty otherwise.
                profileStatus = Label(r, profile.Busy ? "Selesaikan login di browser..." : "", 0, -319, 810, 44, 17, muted, TextAnchor.MiddleCenter);
                return;
            }

            Picture(r, profile.Texture(), -309, 200, 120, 120);
            // A non-empty nickname wins over the username; the same value is reused below when the
            // nickname is already fixed.
            string who = !string.IsNullOrEmpty(profile.Nickname) ? profile.Nickname : profile.Username;
            Label(r, who, -30, 215, 420, 40, 30, white, TextAnchor.MiddleLeft, true);
            Label(r, profile.SignedIn ? "Akun terhubung" : "DP dapat dipakai untuk latihan offline", -30, 178, 420, 30, 17, muted, TextAnchor.MiddleLeft);

            if (!profile.NicknameChanged)
            {
                Label(r, "NICKNAME", 0, 120, 810, 28, 18, gold, TextAnchor.MiddleCenter, true);
                Label(r, "Hanya bisa diganti satu kali selamanya.", 0, 95, 810, 26, 16, muted, TextAnchor.MiddleCenter);
                // pendingNickname is a field, and the input writes every edit back into it, so a
                // draft survives redraws of this panel.
                string currentNick = pendingNickname ?? "";
                InputField nickField = Input(r, currentNick, "Masukkan nickname", -100, 58, 490, s => pendingNickname = s);
                // The 20-character cap is enforced only by the input field; the save handler
                // checks only the minimum length and the allowed characters.
                nickField.characterLimit = 20;
                Button(r, "SIMPAN", 290, 58, 200, 55, () =>
                {
                    // Validation runs on the trimmed text, so "  ab " becomes "ab" with length 2
                    // and is rejected.
                    if (string.IsNullOrWhiteSpace(pendingNickname) || pendingNickname.Trim().Length < 3) { ProfileError("Nickname minimal 3 karakter."); return; }
                    // Only ASCII letters, digits and underscore pass, so "ab c" and "a-b" both
                    // fail. The trimmed value is what gets saved.
                    if (!Regex.IsMatch(pendingNickname.Trim(), "^[a-zA-Z0-9_]+$")) { ProfileError("Hanya huruf, angka, underscore."); return; }
                    profile.SetNickname(pendingNickname.Trim());
                }, true);
            }
            else
            {
                Label(r, "Nickname: " + who, 0, 105, 810, 30, 20, muted, TextAnchor.MiddleCenter);
            }

            string[] avatarCodes = { "PAN", "WEN", "YUNG" };
            for (int i = 0; i < 3; i++)
            {
                // Copying into a loop-local gives each click handler its own code; capturing i
                // would leave every handler seeing the final value.
                string code = avatarCodes[i];
                // Buttons sit at x = -315, -165 and -15. The portrait comes from Resources under
                // "Portraits/" plus the code.
                Button btn = Button(r, code, -315 + i * 150, -20, 133, 105, () => profile.SelectAvatar(code));
                Picture(btn.transform, Resources.Load<Texture2D>("Portraits/" + code), 0, 13, 55, 55);
                // The caption is moved below the portrait so the two do not overlap inside the
                // 105-high button.
                Text lbl = btn.GetComponentInChildren<Text>();
                lbl.rectTransform.anchoredPosition = new Vector2(0, -30);
                lbl.rectTransform.sizeDelta = new Vector2(120, 30);
            }
            Button(r, "PILIH FOTO", 234, -20, 300, 55, profile.PickPhoto);
            Label(r, "Pilih DP atau unggah foto game.", 0, -108, 810, 40, 18, muted, TextAnchor.MiddleCenter);
            Button(r, "KELUAR AKUN", -270, -185, 250, 55, () =>
            {
                // Logout is refused while game.State is non-null, which means a game state is
                // still loaded.
                if (game.State != null) { ProfileError("Kembali ke menu sebelum keluar akun."); return; }
                profile.Logout();
            });
            Button(r, "HAPUS AKUN", 0, -185, 250, 55, () => Application.OpenURL("https://account.example/public/hapus-akun.php"));
            // modal holds the dialog currently open; destroying its GameObject closes the panel.
            Button(r, "SELESAI", 270, -185, 250, 55, () => Destroy(modal.gameObject), true);
            profileStatus = Label(r, profile.SignedIn ? "" : string.IsNullOrEmpty(profile.LoginCode) ? "Login dibuka di browser LORVEVAN." : "Cocokkan kode " + profile.LoginCode + " di browser.", 0, -319, 810, 44, 17, muted, TextAnchor.MiddleCenter);
        }

        /// <summary>
        /// A login-only dialog with the same three sign-in routes as the signed-out profile panel,
        /// but without registration or offline avatars.
        /// </summary>
        void QuickLogin()
        {
            RectTransform r = Modal("Masuk ke LORVEVAN");
            Label(r, "Pilih cara masuk untuk main online.", 0, 174, 810, 55, 30, white, TextAnchor.MiddleCenter, true);
            Button(r, "LANJUT DENGAN GOOGLE", 0, 74, 660, 80, () => profile.BeginSocialLogin("google"), true);
            Button(r, "LANJUT DENGAN FACEBOOK", 0, -25, 660, 72, () => profile.BeginSocialLogin("facebook"));
            Button(r, "MASUK DENGAN EMAIL", 0, -115, 660, 62, profile.BeginLorvevanLogin);
            profileStatus = Label(r, profile.Busy ? "Menghubungkan..." : "", 0, -199, 810, 44, 17, muted, TextAnchor.MiddleCenter);
            Label(r, "Tidak perlu password baru untuk Google/Facebook.", 0, -253, 810, 44, 18, muted, TextAnchor.MiddleCenter);
        }

        /// <summary>
        /// Avatar and photo choice without an account; the back button redraws the profile panel in
        /// place of this one.
        /// </summary>
        void OfflineAvatarPanel()
        {
            RectTransform r = Modal("DP latihan offline");
            string[] avatarCodes = { "PAN", "WEN", "YUNG" };
            for (int i = 0; i < 3; i++)
            {
                string code = avatarCodes[i];
                // Buttons are 240 apart at x = -240, 0 and 240, with the caption pushed below the
                // larger portrait.
                Button btn = Button(r, code, -240 + i * 240, 75, 190, 190, () => profile.SelectAvatar(code));
                Picture(btn.transform, Resources.Load<Texture2D>("Portraits/" + code), 0, 25, 115, 115);
                btn.GetComponentInChildren<Text>().rectTransform.anchoredPosition = new Vector2(0, -65);
            }
            Button(r, "PILIH FOTO", 0, -115, 500, 65, profile.PickPhoto);
            Button(r, Lang.BTN_BACK, 0, -220, 500, 60, ProfilePanel);
            profileStatus = Label(r, "Pilihan ini juga bisa dipakai tanpa masuk akun.", 0, -315, 810, 44, 17, muted, TextAnchor.MiddleCenter);
        }

        /// <summary>
        /// Returns without opening anything while a tile is being dragged or a drop is still
        /// pending.
        /// </summary>
        public void ShowTile(string face)
        {
            if (dragging || dropPending) return;
            RectTransform r = Modal("Detail keping");
            FaceCard(r, face, -205, 0, 240, 360);
            Label(r, FaceName(face), 160, 97, 360, 90, 43, white, TextAnchor.MiddleCenter, true);
            Label(r, "Gambar diperbesar\nuntuk membantu membaca meja.", 160, -22, 360, 95, 25, muted, TextAnchor.MiddleCenter);
            Button(r, "KEMBALI KE MEJA", 160, -169, 355, 65, () => Destroy(modal.gameObject), true);
        }

        /// <summary>
        /// Runs only for an online game with state loaded. An opponent is a seat whose id is not
        /// yours, whose bot flag is not true (a missing flag counts as human) and which is
        /// occupied.
        /// </summary>
        void RatingPanel()
        {
            if (!game.Online || game.State == null)
                return;
            JToken seats = game.State["seats"];
            string you = (string)game.State["you"];
            JToken[] opponents = seats.Where(s => (string)s["id"] != you && (bool?)s["bot"] != true && (bool)s["occupied"]).ToArray();
            if (opponents.Length == 0) { ShowError("Tidak ada pemain lain untuk dinilai."); return; }
            // Both dictionaries are cleared so each opening starts with no stars and no kudos
            // selected.
            pendingStars.Clear();
            pendingKudos.Clear();
            // The panel is drawn through a coroutine, so it appears one frame after this call.
            StartCoroutine(DeferredRatingPanel(opponents));
        }

        IEnumerator DeferredRatingPanel(JToken[] opponents)
        {
            yield return null;
            DrawRatingPanel(opponents);
        }

        /// <summary>
        /// Destroys any open modal and rebuilds the whole panel from the pendingStars and
        /// pendingKudos state; every star and kudos tap calls this again.
        /// </summary>
        void DrawRatingPanel(JToken[] opponents)
        {
            if (modal) Destroy(modal.gameObject);
            modal = Rect("Dialog", canvasRoot, 0, 0, 1920, 1080);
            Box(modal, 0, 0, 3000, 1800, new Color(.035f, .015f, .06f, .91f));

            int panelH = opponents.Length * 195 + 100;
            // The box is sized to the rows but capped at 720. One opponent gives 1*195+100+120 =
            // 415; three give 805, which is clamped to 720.
            RectTransform box = Box(modal, 0, 0, 960, Mathf.Min(720, panelH + 120), new Color(.035f, .12f, .115f)).rectTransform;
            Label(box, "NILAI PEMAIN", 0, box.rect.height / 2 - 36, 810, 64, 33, gold, TextAnchor.MiddleLeft, true);
            Button(box, "X", 417, box.rect.height / 2 - 36, 55, 55, () => Destroy(modal.gameObject));

            // 120 is reserved for the title and the finish button. With three opponents the view
            // is 600 high, the content is 3*195+60 = 645, and the list scrolls by 45.
            float contentH = box.rect.height - 120;
            RectTransform scrollBox = Rect("ScrollBox", box, 0, -20, 880, contentH);
            RectTransform viewport = Rect("Viewport", scrollBox, 0, 0, 880, contentH);
            // RectMask2D clips rows that scroll outside the viewport.
            viewport.gameObject.AddComponent<RectMask2D>();

            float totalH = opponents.Length * 195 + 60;
            RectTransform contentRect = Rect("Content", viewport, 0, 0, 860, Mathf.Max(contentH, totalH));
            // Anchoring and pivoting the content at top-centre makes the negative row offsets
            // count down from the top edge.
            contentRect.anchorMin = new Vector2(0.5f, 1f);
            contentRect.anchorMax = new Vector2(0.5f, 1f);
            contentRect.pivot = new Vector2(0.5f, 1f);
            ScrollRect scroll = scrollBox.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = viewport;
            scroll.content = contentRect;
            scroll.horizontal = false;
            scroll.vertical = true;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = 40;

            // Each row is 175 high and centred at y-92, and y then drops by 195, leaving a 20 gap.
            // Row 0 is centred at -102 and row 1 at -297.
            float y = -10;
            foreach (JToken op in opponents)
            {
                string seatId = (string)op["id"];
                string playerName = (string)op["name"] ?? "Pemain";

                RectTransform row = Box(contentRect, 0, y - 92, 830, 175, new Color(.08f, .04f, .16f, .85f)).rectTransform;
                Label(row, playerName, -200, 60, 400, 32, 25, white, TextAnchor.MiddleLeft, true);

                // playerStats is optional; the stats line is drawn only when an entry exists for
                // this seat.
                JToken ps = game.State["playerStats"]?[seatId];
                if (ps != null && ps.Type != JTokenType.Null)
                {
                    int games = (int?)ps["gamesPlayed"] ?? 0;
                    int wins = (int?)ps["wins"] ?? 0;
                    float avgRating = (float?)ps["avgRating"] ?? 0;
                    int ratingCount = (int?)ps["ratingCount"] ?? 0;
                    string statsText = string.Format("{0} game · {1} menang", games, wins);
                    // The rating suffix appears only once someone has rated. For example 12 games,
                    // 5 wins, average 4.2 and 8 ratings gives "12 game · 5 menang · 4.2★ (8)".
                    if (ratingCount > 0)
                        statsText += string.Format(" · {0:F1}★ ({1})", avgRating, ratingCount);
                    Label(row, statsText, -200, 30, 400, 24, 16, muted, TextAnchor.MiddleLeft);
                }

                Label(row, "Rating:", 200, 68, 150, 24, 16, muted, TextAnchor.MiddleCenter);

                // 0 means no star chosen yet, so all five stars are drawn hollow.
                int currentStar = pendingStars.ContainsKey(seatId) ? pendingStars[seatId] : 0;
                for (int star = 1; star <= 5; star++)
                {
                    // Copying the loop counter gives each handler its own star value instead of
                    // the shared counter.
                    int s = star;
                    Button starBtn = Button(row, s <= currentStar ? "★" : "☆", 135 + (s - 1) * 52, 35, 46, 42, () =>
                    {
                        // The choice is stored before the rebuild so the new panel shows it. A
                        // request is sent on every tap, including a repeat of the same star.
                        pendingStars[seatId] = s;
                        DrawRatingPanel(opponents);
                        SubmitRating(seatId, s);
                    }, s <= currentStar);
                    starBtn.GetComponentInChildren<Text>().fontSize = 28;
                }

                // The per-seat set is created on demand, and the handlers capture the set itself,
                // so picks survive rebuilds until RatingPanel clears the dictionary.
                if (!pendingKudos.ContainsKey(seatId))
                    pendingKudos[seatId] = new HashSet<string>();
                HashSet<string> myKudos = pendingKudos[seatId];

                for (int ki = 0; ki < KudosIds.Length; ki++)
                {
                    string kid = KudosIds[ki];
                    bool picked = myKudos.Contains(kid);
                    // Kudos are laid out three per row. krow uses integer division before
                    // conversion, so ki = 4 gives column 1, row 1 at x = -10, y = -64.
                    float col = ki % 3;
                    float krow = ki / 3;
                    Button kb = Button(row, KudosLabels[ki], -280 + col * 270, -20 - krow * 44, 255, 38, () =>
                    {
                        // Kudos can only be added. Tapping one already picked only redraws the
                        // panel and sends nothing.
                        if (!myKudos.Contains(kid))
                        {
                            myKudos.Add(kid);
                            SubmitKudos(seatId, kid);
                        }
                        DrawRatingPanel(opponents);
                    }, picked);
                    kb.GetComponentInChildren<Text>().fontSize = 16;
                }

                y -= 195;
            }

            Button(box, "SELESAI", 0, -box.rect.height / 2 + 36, 810, 55, () => Destroy(modal.gameObject), true);
        }

        /// <summary>
        /// Sends the star rating for a seat, tagged with the room code taken from game.State.
        /// </summary>
        void SubmitRating(string seatId, int stars)
        {
            JObject body = new JObject { ["op"] = "rate-player", ["code"] = (string)game.State["code"], ["target"] = seatId, ["stars"] = stars };
            StartCoroutine(RatingRequest(body));
        }

        /// <summary>
        /// Sends one kudos type for a seat, in the same request format as ratings.
        /// </summary>
        void SubmitKudos(string seatId, string kudosType)
        {
            JObject body = new JObject { ["op"] = "give-kudos", ["code"] = (string)game.State["code"], ["target"] = seatId, ["kudosType"] = kudosType };
            StartCoroutine(RatingRequest(body));
        }

        /// <summary>
        /// Posts the JSON body to net.php under the game's base URL and reports only whether the
        /// request failed; the response body is not read.
        /// </summary>
        IEnumerator RatingRequest(JObject body)
        {
            while (ratingBusy) yield return null; // one request at a time, in the order tapped
            ratingBusy = true;
            using UnityWebRequest request = new UnityWebRequest(game.BaseUrl + "/net.php", "POST");
            request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(body.ToString()));
            request.downloadHandler = new DownloadHandlerBuffer();
            // The login header is added only for a signed-in profile that has a login code; the
            // player token is added only when one is set.
            if (profile != null && profile.SignedIn && !string.IsNullOrEmpty(profile.LoginCode))
                request.SetRequestHeader("X-Lorvevan-Login", profile.LoginCode);
            if (!string.IsNullOrEmpty(game.Token))
                request.SetRequestHeader("X-Player-Token", game.Token);
            request.SetRequestHeader("Content-Type", "application/json");
            yield return request.SendWebRequest();
            // The flag is cleared whatever the result, so one failed request does not hold back
            // the ones waiting behind it.
            ratingBusy = false;
            if (request.result != UnityWebRequest.Result.Success)
                ShowError(Lang.MSG_RATING_FAILED);
        }

        /// <summary>
        /// Draws a small average-rating badge under a seat, and nothing when stats are missing or
        /// no ratings exist yet.
        /// </summary>
        void DrawPlayerStatsBadge(Transform root, string seatId)
        {
            JToken ps = game.State?["playerStats"]?[seatId];
            if (ps == null || ps.Type == JTokenType.Null) return;
            float avgRating = (float?)ps["avgRating"] ?? 0;
            int ratingCount = (int?)ps["ratingCount"] ?? 0;
            if (ratingCount == 0) return;
            Image b = Box(root, 0, -180, 100, 26, new Color(.08f, .04f, .14f, .9f));
            // With raycastTarget off, taps on the badge go through to the seat element beneath it.
            b.raycastTarget = false;
            Label(b.transform, string.Format("{0:F1}★ ({1})", avgRating, ratingCount), 0, 0, 95, 24, 14, gold, TextAnchor.MiddleCenter);
        }

        /// <summary>
        /// Pairs each flower with a season for ordering: plum/spring 1, orchid/summer 2,
        /// bamboo/autumn 3. Any other face, null included, gives 4.
        /// </summary>
        int FlowerRank(string face)
        {
            if (face == "plum" || face == "spring") return 1;
            if (face == "orchid" || face == "summer") return 2;
            if (face == "bamboo" || face == "autumn") return 3;
            return 4;
        }

        /// <summary>
        /// Returns the larger of your progress points and the hu hint's points, with missing values
        /// counted as 0. Progress 2 and hint 5 gives 5.
        /// </summary>
        int CurrentHandPoints()
        {
            JObject s = game.State;
            int progressPoints = (int?)s?["pointProgress"]?[(string)s["you"]]?["points"] ?? 0;
            // The cast to JObject makes a JSON null huHint count as 0 rather than being indexed.
            int huHintPoints = (int?)(s?["huHint"] as JObject)?["points"] ?? 0;
            return Math.Max(progressPoints, huHintPoints);
        }

        void DrawLivePoints()
        {
            JObject s = game.State;
            string id = (string)s["you"];
            // Joker rules are shown with the same point display as house rules.
            string mode = (string)s["ruleMode"] == "joker" ? "house" : (string)s["ruleMode"];
            JToken p = s["pointProgress"]?[id];
            JToken[] flowers = s["match"]["currentRound"]["ownFlowers"].ToArray();
            // The minimum fan defaults to 3 when the round does not provide one.
            int minFan = (int?)(s["match"] as JObject)?["currentRound"]?["lorvevanMinFan"] ?? 3;

            if (!pointDetailOpen)
            {
                // The collapsed tab is a button; tapping it sets pointDetailOpen and re-renders,
                // which draws the detail box instead.
                Transform tab = Button(content, "", 830, -218, 220, 96, () => { pointDetailOpen = true; Render(); }, false).transform;
                tab.GetComponent<Image>().color = new Color(.25f, .16f, .46f, .75f);
                Label(tab, mode == "house" ? Lang.Get("POINTS_ROUND") : Lang.Get("FLOWERS"), 0, 28, 210, 24, 16, gold, TextAnchor.MiddleCenter, true);
                // House mode shows current points against the minimum, for example "2 / 3"; other
                // modes show how many flowers you hold.
                Label(tab, mode == "house" ? CurrentHandPoints() + " / " + minFan : flowers.Length + " TILE", 0, -1, 210, 32, 27, white, TextAnchor.MiddleCenter, true);
                Label(tab, "▼ TAP DETAIL", 0, -32, 210, 22, 13, muted, TextAnchor.MiddleCenter);
                return;
            }
            DrawPointDetail(s, id, mode, p, minFan, flowers);
        }

        /// <summary>
        /// Expanded breakdown. Its height follows the row count, and tapping it collapses it back
        /// to the tab.
        /// </summary>
        void DrawPointDetail(JObject s, string id, string mode, JToken p, int minFan, JToken[] flowers)
        {
            int dragonPoints = (int?)p?["dragonPoints"] ?? 0;
            int seatFlowerPoints = (int?)p?["seatFlowerPoints"] ?? 0;

            JObject huHint = s["huHint"] as JObject;
            bool canShowHuHint = huHint != null && huHint.Type != JTokenType.Null;
            JToken[] huPatterns = canShowHuHint ? huHint["patterns"]?.ToArray() : null;

            // In house mode the base is 2 rows plus one each for dragon and seat-flower points.
            // When hint patterns exist the count is instead patterns + 1, the extra row being the
            // total.
            int rowsCount = 0;
            if (mode == "house")
            {
                rowsCount = 2;
                if (dragonPoints > 0) rowsCount++;
                if (seatFlowerPoints > 0) rowsCount++;
                if (canShowHuHint && huPatterns != null)
                    rowsCount = huPatterns.Length + 1;
            }
            else
            {
                rowsCount = 1;
            }

            // The centre is raised by half the extra height so the bottom edge stays at -266,
            // level with the collapsed tab. Four rows give boxH = 200, centred at -166.
            int boxH = 80 + rowsCount * 30;
            Transform box = Button(content, "", 830, -218 + (boxH - 96) / 2, 240, boxH, () => { pointDetailOpen = false; Render(); }, false).transform;
            box.GetComponent<Image>().color = new Color(.18f, .1f, .34f, .8f);
            Label(box, "▲ " + Lang.Get("POINTS_ROUND"), 0, boxH / 2 - 18, 228, 24, 16, gold, TextAnchor.MiddleCenter, true);

            // Rows start 46 below the box centre's top offset and step down 28, or 26 for the
            // muted hint rows.
            float y = boxH / 2 - 46;
            if (mode == "house")
            {
                if (canShowHuHint && huPatterns != null)
                {
                    foreach (JToken pat in huPatterns)
                    {
                        string pName = (string)pat["name"];
                        int pPoints = (int?)pat["points"] ?? 0;
                        Label(box, pName, -10f, y, 160, 26, 17, white, TextAnchor.MiddleLeft);
                        Label(box, "+" + pPoints, 75, y, 55, 26, 17, gold, TextAnchor.MiddleRight, true);
                        y -= 28;
                    }
                    Box(box, 0, y + 10, 220, 1f, new Color(.5f, .4f, .7f, .45f));
                    y -= 8;
                    // The total comes from the hint's own points and turns gold once it reaches
                    // minFan; otherwise it is drawn red-orange.
                    int totalPts = canShowHuHint ? (int?)huHint["points"] ?? 0 : CurrentHandPoints();
                    bool ok = totalPts >= minFan;
                    Label(box, "TOTAL " + totalPts + " / " + minFan, 0, y, 220, 28, 20, ok ? gold : new Color(1, .45f, .35f), TextAnchor.MiddleCenter, true);
                }
                else
                {
                    if (dragonPoints > 0)
                    {
                        Label(box, "Naga terbuka", -10, y, 160, 26, 17, white, TextAnchor.MiddleLeft);
                        Label(box, "+" + dragonPoints, 75, y, 55, 26, 17, gold, TextAnchor.MiddleRight, true);
                        y -= 28;
                    }
                    if (seatFlowerPoints > 0)
                    {
                        Label(box, "Bunga kursi", -10, y, 160, 26, 17, white, TextAnchor.MiddleLeft);
                        Label(box, "+" + seatFlowerPoints, 75, y, 55, 26, 17, gold, TextAnchor.MiddleRight, true);
                        y -= 28;
                    }
                    // The hand counts as concealed only when your meld list exists and is empty; a
                    // missing list yields null, so no row is shown.
                    bool concealed = s["match"]?["currentRound"]?["melds"]?[id]?.Count() == 0;
                    int flowerCount = flowers.Length;
                    // These muted "+1" rows are shown as possible bonuses only; the total below
                    // comes from CurrentHandPoints and does not add them.
                    if (concealed)
                    {
                        Label(box, "Tangan Tertutup?", -10, y, 160, 26, 15, muted, TextAnchor.MiddleLeft);
                        Label(box, "+1", 75, y, 55, 26, 15, muted, TextAnchor.MiddleRight);
                        y -= 26;
                    }
                    if (flowerCount == 0)
                    {
                        Label(box, "Tanpa Bunga?", -10, y, 160, 26, 15, muted, TextAnchor.MiddleLeft);
                        Label(box, "+1", 75, y, 55, 26, 15, muted, TextAnchor.MiddleRight);
                        y -= 26;
                    }
                    Box(box, 0, y + 10, 220, 1f, new Color(.5f, .4f, .7f, .45f));
                    y -= 8;
                    int totalPts = CurrentHandPoints();
                    bool ok = totalPts >= minFan;
                    Label(box, "TOTAL " + totalPts + " / " + minFan, 0, y, 220, 28, 20, ok ? gold : new Color(1, .45f, .35f), TextAnchor.MiddleCenter, true);
                }
                return;
            }
            // Outside house mode the box shows just the flower count.
            Label(box, string.Format("Bunga: {0} tile", flowers.Length), 0, y, 220, 26, 18, white, TextAnchor.MiddleCenter);
        }
    }
}
