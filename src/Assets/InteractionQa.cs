/*
 * Runs a scripted end-to-end check of the running app. The Start coroutine steps through the
 * intro, title menu, music output, interactive tutorial, settings, an AI match and two restored
 * game states. It throws an exception at the first mismatch and logs a marker line after each
 * group of checks passes. Update runs every frame alongside it: it makes sure the tutorial never
 * falls back to the menu, and it clicks each new rule-guide arrow, counting them in guideCount,
 * which Start later requires to equal 16. Capture writes PNG screenshots beside the project's
 * Assets folder.
 */
using System.Linq;
using System.IO;
using System.Collections;
using System.Globalization;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelvoTec
{
    /// <summary>
    /// Start fetches GameService and LorvevanApp with GetComponent, so this component must sit on
    /// the same GameObject as both.
    /// </summary>
    public class InteractionQa : MonoBehaviour
    {
        /// <summary>
        /// Stays null until Start has passed its opening 0.85 s wait, so until then Update returns
        /// early at the !qaApp test.
        /// </summary>
        GameService service;
        LorvevanApp qaApp;
        /// <summary>
        /// Earliest unscaled time at which Update may click another guide arrow, which spaces
        /// clicks at least 0.9 s apart.
        /// </summary>
        float nextGuideClick;
        /// <summary>
        /// Title of the last guide whose arrow was clicked, so a guide that stays on screen for
        /// several frames is clicked only once.
        /// </summary>
        string lastGuide;
        /// <summary>
        /// Counts clicked guide arrows; Start demands exactly 16 once the tutorial ends, and Update
        /// screenshots the 5th and 13th.
        /// </summary>
        int guideCount;
        /// <summary>
        /// Set only after the tutorial has produced a game state, so the menu-flash check does not
        /// fire during the empty state before the first load.
        /// </summary>
        bool tutorialStarted;

        void Update()
        {
            // While the tutorial is active, losing the state or finding the menu art object after
            // it started means the main menu showed mid-transition; the exception stops the whole
            // run.
            if (qaApp && qaApp.TutorialActive && service != null)
            {
                if (service.State != null) tutorialStarted = true;
                if (tutorialStarted && (service.State == null || GameObject.Find("Cinematic menu art")))
                    throw new System.Exception("Tutorial flashed main menu during transition");
            }
            else tutorialStarted = false;
            // qaApp and service are assigned in Start without a yield between them, so once qaApp
            // is set, service is set too. A click also waits until the service is idle with no
            // queued input.
            if (!qaApp || !qaApp.Guiding || service.Busy || service.InputPending || Time.unscaledTime < nextGuideClick) return;
            var arrow = GameObject.Find("Tutorial rule touch");
            // Equal titles mean this guide was already clicked; a different title is treated as a
            // new guide.
            if (!arrow || !arrow.activeInHierarchy || qaApp.GuideTitle == lastGuide) return;
            lastGuide = qaApp.GuideTitle;
            Debug.Log("LORVEVAN_QA_RULE_GUIDE " + lastGuide);
            guideCount++;
            nextGuideClick = Time.unscaledTime + 0.9f;
            // The screenshot is taken before the click, while the arrow is still on screen.
            if (guideCount == 5 || guideCount == 13) Capture("SelvoTec-v20-guide-" + guideCount + ".png");
            arrow.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        }

        /// <summary>
        /// With no state, the ?. yields null and the is test fails, so this returns false until a
        /// match object exists.
        /// </summary>
        bool Playing() { return service.State?["match"] is JObject; }

        /// <summary>
        /// One long coroutine: each phase waits under a real-time deadline, then verifies, and a
        /// thrown exception ends the coroutine at that phase.
        /// </summary>
        IEnumerator Start()
        {
            yield return new WaitForSeconds(0.85f);
            var app = GetComponent<LorvevanApp>();
            qaApp = app;
            service = GetComponent<GameService>();
            // Service failures are only logged with a searchable prefix, not thrown, so they do
            // not end the run by themselves.
            service.Failed += message => Debug.LogError("LORVEVAN_QA_SERVICE_ERROR " + message);
            // At 0.85 s the intro must still be in its first phase, "studio".
            if (!app.IntroActive || app.IntroPhase != "studio") throw new System.Exception("Producer intro missing: " + app.IntroPhase);
            Capture("SelvoTec-v12-studio.png");
            // One 20-second budget covers both the wait for the "cast" phase and the later wait
            // for the intro to end.
            float introDeadline = Time.realtimeSinceStartup + 20;
            while (app.IntroPhase != "cast" && Time.realtimeSinceStartup < introDeadline) yield return null;
            yield return new WaitForSeconds(0.5f);
            if (app.IntroPhase != "cast") throw new System.Exception("LORVEVAN cast intro missing");
            Capture("SelvoTec-v12-cast.png");
            while (app.IntroActive && Time.realtimeSinceStartup < introDeadline) yield return null;
            if (app.IntroActive) throw new System.Exception("Intro never finished");
            yield return null;
            Capture("SelvoTec-v12-title.png");
            // The texture name on this RawImage identifies the selected mode. MoveMenu is
            // relative, so the order is Battle, Online, Training, Options: +1, +2, -1 and -2 sum
            // to 0 and leave Battle selected.
            var menuArt = GameObject.Find("Cinematic menu art").GetComponent<RawImage>();
            if (menuArt.texture.name != "Battle") throw new System.Exception("Battle title art missing");
            app.MoveMenu(1);
            if (menuArt.texture.name != "Online") throw new System.Exception("Online selection art missing");
            Capture("SelvoTec-v18-online-menu.png");
            app.MoveMenu(2);
            if (menuArt.texture.name != "Options") throw new System.Exception("Options selection art missing");
            Capture("SelvoTec-v18-options-menu.png");
            app.MoveMenu(-1);
            if (menuArt.texture.name != "Training") throw new System.Exception("Training art missing");
            app.MoveMenu(-2); Debug.Log("LORVEVAN_QA_ILLUSTRATED_MODE_NAVIGATION_PASSED");
            // For each screen aspect, Cover must return a frame no larger than 1 by 1 whose
            // texture-space aspect matches within 0.001. Example: a 2048x1024 texture at 16:9
            // passes with width 0.889 and height 1, since 2048*0.889/1024 ≈ 1.778.
            foreach (float covered in new[] { 4f / 3f, 16f / 9f, 13f / 6f, 22f / 9f })
            {
                var frame = LorvevanCoverImage.Cover((float)menuArt.texture.width / menuArt.texture.height, covered);
                if (Mathf.Abs((menuArt.texture.width * frame.width) / (menuArt.texture.height * frame.height) - covered) > 0.001f
                    || frame.width > 1 || frame.height > 1) throw new System.Exception("Menu art aspect distorted");
            }
            Debug.Log("LORVEVAN_QA_COVER_IMAGE_ASPECTS_PASSED");
            // Finds the AudioSource on this GameObject whose clip is named MahjongGarden;
            // FirstOrDefault gives null when none match.
            var musicSource = GetComponents<AudioSource>().FirstOrDefault(a => a.clip && a.clip.name == "MahjongGarden");
            if (!musicSource) throw new System.Exception("Music clip missing");
            Debug.Log("LORVEVAN_AUDIO_DIAGNOSTIC loaded=" + musicSource.clip.loadState + " playing=" + musicSource.isPlaying + " volume=" + musicSource.volume + " mute=" + musicSource.mute + " listener=" + AudioListener.volume + " pause=" + AudioListener.pause);
            // Reads 12 buffers of 2048 samples, 0.1 s apart in real time (about 1.2 s), and keeps
            // the largest absolute value. A peak under 0.00001 counts as silence.
            float[] audioSamples = new float[2048];
            float peak = 0f;
            for (int sample = 0; sample < 12; sample++)
            {
                // Only channel 0 is sampled.
                musicSource.GetOutputData(audioSamples, 0);
                foreach (float value in audioSamples) peak = Mathf.Max(peak, Mathf.Abs(value));
                yield return new WaitForSecondsRealtime(0.1f);
            }
            Debug.Log("LORVEVAN_AUDIO_OUTPUT_PEAK=" + peak);
            if (!musicSource.isPlaying || peak < 0.00001f) throw new System.Exception("Music output is silent");
            Debug.Log("LORVEVAN_QA_MUSIC_OUTPUT_PASSED");
            FindButton("LATIHAN MAIN").onClick.Invoke();
            float lessonDeadline = Time.realtimeSinceStartup + 40;
            while ((service.Busy || app.Guiding || app.TutorialStep != 0 || service.State == null) && Time.realtimeSinceStartup < lessonDeadline) yield return null;
            yield return new WaitForSeconds(0.6f);
            // The state's version must stay the same across 1.1 s, which shows the AI does not act
            // while the player waits.
            if (!service.TutorialMode) throw new System.Exception("Tutorial timer not frozen");
            int tutorialVersion = (int)service.State["version"];
            yield return new WaitForSeconds(1.1f);
            if ((int)service.State["version"] != tutorialVersion) throw new System.Exception("Tutorial AI advanced while waiting");
            // Only the target tile (9s:0, used below) may be played. A drag check and a direct
            // discard Action on another tile must both be refused, and an unchanged version one
            // frame later shows the action was ignored.
            if (app.CanDrag("1m:0")) throw new System.Exception("Wrong tile can be dragged during tutorial");
            service.Action(new JObject { ["type"] = "discard", ["tileId"] = "1m:0" });
            yield return null;
            if ((int)service.State["version"] != tutorialVersion) throw new System.Exception("Tutorial bypassed target guard");
            Capture("SelvoTec-v19-tutorial-drag.png");
            // Seven steps: 0, 2 and 4 drag tile 9s:0, 1 presses PONG, 3 presses CHOW, 5 taps the
            // flower target and 6 presses HU. Each step waits up to 45 s to become current, then
            // up to 45 s more for its control to be usable.
            for (int step = 0; step < 7; step++)
            {
                lessonDeadline = Time.realtimeSinceStartup + 45;
                while ((app.TutorialStep != step || app.Guiding || service.Busy || service.InputPending) && Time.realtimeSinceStartup < lessonDeadline) yield return null;
                if (app.TutorialStep != step) throw new System.Exception("Tutorial stalled before step " + step);
                yield return new WaitForSeconds(0.35f);
                // On timeout this loop exits without throwing; a missing control then fails in
                // First or FindButton, and an unfinished guide fails on the next check.
                float readyBy = Time.realtimeSinceStartup + 45;
                while (Time.realtimeSinceStartup < readyBy)
                {
                    bool on = !app.Guiding && !service.Busy && !service.InputPending;
                    if (step == 0 || step == 2 || step == 4) on = on && app.CanDrag("9s:0");
                    else if (step == 5) on = on && GameObject.Find("Tutorial flower touch") != null;
                    else on = on && FindObjectsByType<Button>(FindObjectsSortMode.None).Any(b => b.interactable && b.GetComponentInChildren<Text>()?.text == (step == 1 ? "PONG" : step == 3 ? "CHOW" : "HU"));
                    if (on) break;
                    yield return null;
                }
                if (app.Guiding) throw new System.Exception("Guide did not finish: " + app.GuideTitle);
                if (step == 0 || step == 2 || step == 4)
                {
                    var guideTile = FindObjectsByType<DragTile>(FindObjectsSortMode.None).First(t => t.TileId == "9s:0");
                    // The drag starts at the tile's screen point and moves up by 70 px per 1080 px
                    // of screen height; at 1440 px that is 93.3 px.
                    var guideDrop = new PointerEventData(EventSystem.current) { position = RectTransformUtility.WorldToScreenPoint(null, guideTile.transform.position) };
                    guideTile.OnBeginDrag(guideDrop); guideDrop.position += new Vector2(0, Screen.height * 70 / 1080f); guideTile.OnDrag(guideDrop); guideTile.OnEndDrag(guideDrop);
                }
                else if (step == 5)
                {
                    Capture("SelvoTec-v19-tutorial-flower.png");
                    GameObject.Find("Tutorial flower touch").GetComponent<Button>().onClick.Invoke();
                }
                else
                {
                    if (step == 1) Capture("SelvoTec-v19-tutorial-pong.png");
                    FindButton(step == 1 ? "PONG" : step == 3 ? "CHOW" : "HU").onClick.Invoke();
                }
            }
            lessonDeadline = Time.realtimeSinceStartup + 45;
            while (app.TutorialStep != 7 && Time.realtimeSinceStartup < lessonDeadline) yield return null;
            // Step 7 with the match phase "between-hands" shows the tutorial's HU was handled as a
            // real hand ending.
            if (app.TutorialStep != 7 || (string)service.State["match"]["phase"] != "between-hands") throw new System.Exception("Tutorial real HU did not finish");
            Capture("SelvoTec-v19-tutorial-complete.png");
            // One frame after returning to the menu, tutorial mode, the tutorial flag and the
            // state must all be cleared.
            FindButton("KEMBALI KE MENU").onClick.Invoke(); yield return null;
            if (service.TutorialMode || app.TutorialActive || service.State != null) throw new System.Exception("Tutorial did not clean up");
            // Update clicks the guides during the tutorial, so this count covers every guide the
            // tutorial showed.
            if (guideCount != 16) throw new System.Exception("Rule guide steps missing: " + guideCount);
            Debug.Log("LORVEVAN_QA_HEAD_TAIL_FLOWERS_TURN_ORDER_PASSED");
            Debug.Log("LORVEVAN_QA_INTERACTIVE_TUTORIAL_PASSED");
            Debug.Log("LORVEVAN_QA_TUTORIAL_NO_MENU_FLASH_PASSED");
            // Opens the profile from settings: four account buttons must exist and no InputField
            // may be on screen.
            FindButton("PENGATURAN").onClick.Invoke(); yield return null;
            FindButton("PROFIL PEMAIN").onClick.Invoke(); yield return null;
            if (FindButton("LANJUT DENGAN GOOGLE") == null || FindButton("LANJUT DENGAN FACEBOOK") == null
                || FindButton("MASUK AKUN LORVEVAN LAINNYA") == null || FindButton("DAFTAR AKUN LORVEVAN") == null)
                throw new System.Exception("LORVEVAN login controls missing");
            if (FindObjectsByType<InputField>(FindObjectsSortMode.None).Length != 0) throw new System.Exception("Independent password form still visible");
            Capture("SelvoTec-v12.1-lorvevan-login.png");
            // Opens a portrait picker that must offer PAN, WEN and YUNG; KEMBALI and X then close
            // the screens.
            FindButton("DP LATIHAN").onClick.Invoke(); yield return null;
            if (FindButton("PAN") == null || FindButton("WEN") == null || FindButton("YUNG") == null) throw new System.Exception("Offline portraits missing");
            FindButton("KEMBALI").onClick.Invoke(); yield return null;
            FindButton("X").onClick.Invoke(); yield return null;
            Debug.Log("LORVEVAN_QA_LORVEVAN_LOGIN_UI_PASSED");
            FindButton("PENGATURAN").onClick.Invoke(); yield return null;
            if (!FindObjectsByType<Text>(FindObjectsSortMode.None).Any(t => t.text == "MODE & KESULITAN")) throw new System.Exception("Options unavailable");
            FindButton("LANJUT").onClick.Invoke(); yield return null;
            FindButton("MULAI BERMAIN").onClick.Invoke(); yield return null;
            Debug.Log("LORVEVAN_QA_STUDIO_CAST_TITLE_OPTIONS_PASSED");
            // Starts an AI match and waits up to 30 s for a state whose preparation phase reads
            // "ready".
            FindButton("MAIN DENGAN AI").onClick.Invoke();
            float until = Time.realtimeSinceStartup + 30;
            while ((service.State == null || service.Busy) && Time.realtimeSinceStartup < until) yield return null;
            if (service.State?["preparation"]?["phase"]?.ToString() != "ready") throw new System.Exception("Opening phase missing");
            yield return new WaitForSeconds(0.5f);
            Capture("SelvoTec-v12-winds.png");
            // Wall pieces are children of dynamicRoot whose names start with "wall:"; a fresh wall
            // has 144.
            if (FindFirstObjectByType<TableScene>().dynamicRoot.Cast<Transform>().Count(t => t.name.StartsWith("wall:")) != 144)
                throw new System.Exception("Initial two-tier wall must contain 144 tiles");

            var machine = FindFirstObjectByType<TableScene>();
            var startButton = FindButton("MULAI MESIN");
            if (startButton.GetComponent<LorvevanWorldLabel>() == null) throw new System.Exception("Machine button must follow table console");
            startButton.onClick.Invoke();
            while (service.Busy) yield return null;
            // Checkpoints follow the machine's own clock (MachineSeconds), not real time. At each
            // one no match may exist yet, and invariant formatting names the file "0.85", not
            // "0,85", under comma-decimal locales.
            foreach (float readyBy in new[] { 0.85f, 2.7f, 3.85f, 4.65f, 5.9f })
            {
                while (machine.MachineSeconds < readyBy) yield return null;
                if (Playing()) throw new System.Exception("Hand leaked before opening completed");
                Capture("SelvoTec-v12-machine-" + readyBy.ToString("0.00", CultureInfo.InvariantCulture) + ".png");
            }
            if (machine.MachinePhase != "rolling") throw new System.Exception("Machine animation absent");
            Debug.Log("LORVEVAN_QA_MACHINE_CYCLE_AND_HIDDEN_HAND_PASSED");
            // For up to 35 s, passes every claim offered until the legal actions contain a
            // discard, meaning it is the player's turn.
            until = Time.realtimeSinceStartup + 35;
            while (Time.realtimeSinceStartup < until)
            {
                if (Playing() && !service.Busy)
                {
                    var legal = service.State["match"]["currentRound"]["legalActions"];
                    if (legal["discardTileIds"].Any()) break;
                    if ((bool)legal["canPassClaim"]) service.Action(new JObject { ["type"] = "pass-claim" });
                }
                yield return null;
            }
            if (!Playing() || service.Busy || !service.State["match"]["currentRound"]["legalActions"]["discardTileIds"].Any())
                throw new System.Exception("Opening did not reach player turn");
            Debug.Log("LORVEVAN_QA_OPENING_AND_DICE_PASSED");
            if (Resources.Load<AudioClip>("Audio/MahjongGarden") == null) throw new System.Exception("Music missing");

            // Takes the first legal discard. Dropping it at (12, 12), near the bottom-left screen
            // corner, must count as a cancelled drag, so the tile stays in ownHand.
            string id = (string)service.State["match"]["currentRound"]["legalActions"]["discardTileIds"][0];
            var tile = FindObjectsByType<DragTile>(FindObjectsSortMode.None).First(t => t.TileId == id);
            var drop = new PointerEventData(EventSystem.current);
            drop.position = RectTransformUtility.WorldToScreenPoint(null, tile.transform.position);
            tile.OnBeginDrag(drop);
            drop.position = new Vector2(12, 12);
            tile.OnDrag(drop);
            tile.OnEndDrag(drop);
            yield return null;
            if (!service.State["match"]["currentRound"]["ownHand"].Any(t => (string)t["id"] == id)) throw new System.Exception("Outside drag discarded");
            while (service.Busy) yield return null;
            // Looked up again by id, so the second drag acts on whichever DragTile now shows that
            // tile.
            tile = FindObjectsByType<DragTile>(FindObjectsSortMode.None).First(t => t.TileId == id);
            drop.position = RectTransformUtility.WorldToScreenPoint(null, tile.transform.position);
            tile.OnBeginDrag(drop);
            // An upward drag of 60 px per 1080 px of height, shorter than the tutorial's 70, must
            // still discard; the tile must leave ownHand within 20 s.
            drop.position += new Vector2(0, Screen.height * 60 / 1080f);
            tile.OnDrag(drop);
            tile.OnEndDrag(drop);
            until = Time.realtimeSinceStartup + 20;
            while ((service.Busy || service.State["match"]["currentRound"]["ownHand"].Any(t => (string)t["id"] == id)) && Time.realtimeSinceStartup < until) yield return null;
            if (service.State["match"]["currentRound"]["ownHand"].Any(t => (string)t["id"] == id)) throw new System.Exception("Short drag failed");
            Debug.Log("LORVEVAN_QA_SHORT_DRAG_AND_CANCEL_PASSED");

            while (service.Busy) yield return null;
            // The path is resolved from Application.dataPath. due and nextBot are set 120000 ms
            // ahead in Unix milliseconds, so the restored position stays still during the test.
            var qaState = JObject.Parse(File.ReadAllText(Path.Combine(Application.dataPath, "../../../Tools/qa-v08-pong.json")));
            qaState["due"] = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 120000;
            qaState["nextBot"] = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 120000;
            service.RestoreForQA(qaState.ToString());
            while (service.Busy) yield return null;
            yield return null;
            var pong = FindButton("PONG");
            // The p0 meld count before the press; the check below expects exactly one more.
            int oldMelds = service.State["match"]["currentRound"]["melds"]["p0"].Count();
            var pressData = new PointerEventData(EventSystem.current);
            // Sends only pointer-down, then forces a Render while the button is held. Unity's
            // overloaded !pong becomes true if that render destroyed the pressed button.
            ExecuteEvents.Execute(pong.gameObject, pressData, ExecuteEvents.pointerDownHandler);
            app.Render();
            if (!pong) throw new System.Exception("Pressed PONG button destroyed by render");
            // With the service forced busy, two onClick calls must be queued (InputPending), not
            // dropped. Once resolved within 12 s they must add exactly one meld: oldMelds + 1, not
            // + 2.
            service.BeginBusyPollForQA();
            if (!service.Busy) throw new System.Exception("Busy-poll test missing");
            ExecuteEvents.Execute(pong.gameObject, pressData, ExecuteEvents.pointerUpHandler);
            pong.onClick.Invoke();
            pong.onClick.Invoke();
            if (!service.InputPending) throw new System.Exception("PONG click was dropped while busy");
            until = Time.realtimeSinceStartup + 12;
            while (Time.realtimeSinceStartup < until && (service.InputPending || service.Busy || service.State["match"]["currentRound"]["melds"]["p0"].Count() == oldMelds)) yield return null;
            if (service.State["match"]["currentRound"]["melds"]["p0"].Count() != oldMelds + 1)
                throw new System.Exception("Single PONG did not resolve exactly once");
            Debug.Log("LORVEVAN_QA_SINGLE_PONG_BUSY_POLL_AND_PRESS_STABILITY_PASSED");
            foreach (string name in new[] { "CallPong", "CallChow", "CallHu", "TileClack", "TileDeal", "TileShuffle" })
                if (Resources.Load<AudioClip>("Audio/" + name) == null) throw new System.Exception("Missing audio " + name);
            Debug.Log("LORVEVAN_QA_ACTION_AND_TILE_AUDIO_PASSED");
            while (service.Busy) yield return null;

            // Second restored state: due is 30 s ahead and nextBot 120 s ahead.
            var qaConcealedKong = JObject.Parse(File.ReadAllText(Path.Combine(Application.dataPath, "../../../Tools/qa-v09-state.json")));
            qaConcealedKong["due"] = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 30000;
            qaConcealedKong["nextBot"] = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 120000;
            service.RestoreForQA(qaConcealedKong.ToString());
            while (service.Busy) yield return null;
            // Disabling the component stops its Update calls, so during the 1 s wait only the
            // table view changes while the state it is compared with stays fixed.
            service.enabled = false;
            yield return new WaitForSeconds(1.0f);
            var scene = FindFirstObjectByType<TableScene>();
            // The number of wall pieces must equal the remainingSlots entries in the state's
            // wallLayout.
            if (scene.dynamicRoot.Cast<Transform>().Count(t => t.name.StartsWith("wall:")) != service.State["wallLayout"]["remainingSlots"].Count())
                throw new System.Exception("Wall display diverged from authority");
            // Each non-wall piece must touch the table: the lowest bound of its non-face renderers
            // must be within 0.012 of SurfaceY.
            foreach (Transform child in scene.dynamicRoot)
            {
                if (child.name.StartsWith("wall:")) continue;
                if (Mathf.Abs(child.GetComponentsInChildren<Renderer>().Where(r => !r.name.Contains("Face")).Min(r => r.bounds.min.y) - scene.SurfaceY) > 0.012f)
                    throw new System.Exception("Floating or sunk tile: " + child.name);
            }
            foreach (var seat in service.State["seats"])
            {
                string seatId = (string)seat["id"];
                // A meld with no tiles array is drawn as 4 hidden tiles; otherwise its piece count
                // is the number of tiles in the array.
                int expected = service.State["match"]["currentRound"]["melds"][seatId].Sum(m => m["tiles"] == null ? 4 : m["tiles"].Count());
                if (scene.dynamicRoot.Cast<Transform>().Count(t => t.name.StartsWith($"meld:{seatId}:")) != expected)
                    throw new System.Exception("Opponent meld missing: " + seatId);
            }

            foreach (var seat in service.State["seats"])
            {
                // Meld pieces are named meld:seat:index with one index skipped after each meld.
                // Example: a 3-tile meld takes 0 to 2, expectedIndex becomes 4, and a following
                // kong takes 4 to 7.
                string seatId = (string)seat["id"]; int expectedIndex = 0;
                foreach (var meld in service.State["match"]["currentRound"]["melds"][seatId])
                {
                    var faces = meld["tiles"] as JArray;
                    int count = faces?.Count ?? 4;
                    for (int i = 0; i < count; i++)
                    {
                        var child = scene.dynamicRoot.Find($"meld:{seatId}:{expectedIndex + i}");
                        var faceRenderer = child.GetComponentsInChildren<Renderer>().First(v => v.name.Contains("Face"));
                        if (faces != null)
                        {
                            // An exposed face must be enabled and use the texture named by its
                            // face value. It must also lie face up: at most 0.012 tall and centred
                            // above the average centre of the body renderers.
                            if (!faceRenderer.enabled || faceRenderer.sharedMaterial.mainTexture.name != (string)faces[i]["face"])
                                throw new System.Exception("Wrong or hidden exposed meld face");
                            float faceY = child.GetComponentsInChildren<Renderer>().Where(v => !v.name.Contains("Face")).Average(v => v.bounds.center.y);
                            if (faceRenderer.bounds.size.y > 0.012f || faceRenderer.bounds.center.y <= faceY)
                                throw new System.Exception("Exposed meld not lying face UP: " + child.name);
                        }
                        else if (faceRenderer.enabled) throw new System.Exception("Concealed kong privacy leaked");
                    }
                    expectedIndex += count + 1; // A small gap separates intentional melds.
                }
                // The flowersByPlayer count for each seat must match its "flower:seat:" pieces.
                int expectedFlowers = service.State["flowersByPlayer"][seatId].Count();
                if (scene.dynamicRoot.Cast<Transform>().Count(t => t.name.StartsWith($"flower:{seatId}:")) != expectedFlowers)
                    throw new System.Exception("Flower tiles missing on table");
            }
            if (GameObject.Find("Public tiles p1") || FindObjectsByType<Text>(FindObjectsSortMode.None).Any(t => t.text.Contains("Belum ada kombinasi")))
                throw new System.Exception("Removed summary still visible");
            // Every flower piece must have a local x scale of 0.82, within 0.001.
            foreach (Transform child in scene.dynamicRoot)
                if (child.name.StartsWith("flower:") && Mathf.Abs(child.localScale.x - 0.82f) > 0.001f)
                    throw new System.Exception("Flower too small");

            // None of these labels may appear on any button.
            string[] removed = { "ONLINE", "ATURAN", "AUDIO", "PROFIL", "LAYAR · F11", "KELUAR" };
            for (int i = 0; i < removed.Length; i++)
            {
                string old = removed[i];
                if (FindObjectsByType<Button>(FindObjectsSortMode.None).Any(b => b.GetComponentInChildren<Text>()?.text == old))
                    throw new System.Exception("Expanded toolbar still present: " + old);
            }
            // Every DragTile must have a Physical object, and the DragTile count must equal both
            // ownHand and the "hand:" pieces.
            var hand = FindObjectsByType<DragTile>(FindObjectsSortMode.None);
            if (hand.Length != service.State["match"]["currentRound"]["ownHand"].Count() || hand.Any(t => !t.Physical))
                throw new System.Exception("Hand must be physical table tiles only");
            if (scene.dynamicRoot.Cast<Transform>().Count(t => t.name.StartsWith("hand:")) != hand.Length)
                throw new System.Exception("Physical hand duplicated or missing");
            // Exactly four Mask components, one for each avatar.
            if (FindObjectsByType<Mask>(FindObjectsSortMode.None).Length != 4) throw new System.Exception("Four circular avatars missing");
            // The font must contain all four wind characters. Below, each Text using it must
            // produce at least 4 vertices (one quad) after the canvases update.
            var windFont = Resources.Load<Font>("Brand/NotoSansCJKsc-Regular");
            if (!windFont || !windFont.HasCharacter('東') || !windFont.HasCharacter('南') || !windFont.HasCharacter('西') || !windFont.HasCharacter('北'))
                throw new System.Exception("Wind glyph missing");
            // Hand and p0 meld pieces, sorted by x, must be at least 0.33 apart, so none overlap.
            var bottomRack = scene.dynamicRoot.Cast<Transform>().Where(t => t.name.StartsWith("hand:") || t.name.StartsWith("meld:p0:"))
                .OrderBy(t => t.position.x).ToArray();
            for (int i = 1; i < bottomRack.Length; i++)
                if (bottomRack[i].position.x - bottomRack[i - 1].position.x < 0.33f) throw new System.Exception("Hand overlaps exposed meld");
            Canvas.ForceUpdateCanvases();
            foreach (var label in FindObjectsByType<Text>(FindObjectsSortMode.None).Where(t => t.font == windFont))
                if (label.cachedTextGenerator.vertexCount < 4) throw new System.Exception("Wind glyph has no visible geometry");
            Debug.Log("LORVEVAN_QA_PHYSICAL_HAND_AVATARS_WIND_PASSED");
            Debug.Log("LORVEVAN_QA_COMPACT_TABLE_UI_PASSED");
            Debug.Log("LORVEVAN_QA_MELD_FACES_UP_AND_FLOWERS_VISIBLE_PASSED");

            // The p0 meld pieces must match the committed tile count exactly, so none are drawn
            // twice.
            int committed = service.State["match"]["currentRound"]["melds"]["p0"].Sum(m => m["tiles"] == null ? 4 : m["tiles"].Count());
            if (scene.dynamicRoot.Cast<Transform>().Count(t => t.name.StartsWith("meld:p0:")) != committed)
                throw new System.Exception("Meld duplication");
            // Discards form a ring: |x| or |z| above 2.35 is outside the wall, and both below 0.98
            // would cover the central machine. (1.2, 0.5) passes; (0.5, 0.5) fails.
            foreach (Transform z in scene.dynamicRoot)
                if (z.name.StartsWith("discard:") && (Mathf.Abs(z.localPosition.x) > 2.35f || Mathf.Abs(z.localPosition.z) > 2.35f)) throw new System.Exception("Discard outside wall");
            // No Collider may exist under dynamicRoot, so tiles cannot be clicked.
            if (scene.dynamicRoot.GetComponentsInChildren<Collider>().Any())
                throw new System.Exception("Tile clicking enabled");
            foreach (Transform d in scene.dynamicRoot)
                if (d.name.StartsWith("discard:") && Mathf.Abs(d.localPosition.x) < 0.98f && Mathf.Abs(d.localPosition.z) < 0.98f)
                    throw new System.Exception("Discard covers machine");
            if (FindObjectsByType<Button>(FindObjectsSortMode.None).Any(b => b.GetComponentInChildren<Text>()?.text == "MULAI MESIN"))
                throw new System.Exception("Machine switch active during hand");
            if (scene.MachinePhase != "playing") throw new System.Exception("Machine did not finish");
            Debug.Log("LORVEVAN_QA_WALL_MELDS_CONTACT_AND_DISCARDS_PASSED");
            Capture();
            if (FindObjectsByType<Text>(FindObjectsSortMode.None).Any(t => t.text == "ZOOM" || t.text == "KEPALA" || t.text == "BUNTUT"))
                throw new System.Exception("Removed table labels remain");
            // A face taller than 0.12 shows that the player's own hand stands tilted instead of
            // lying flat.
            foreach (var dragTile in hand)
                if (dragTile.Physical.GetComponentsInChildren<Renderer>().First(v => v.name.Contains("Face")).bounds.size.y < 0.12f)
                    throw new System.Exception("Own hand still lies flat");
            Debug.Log("LORVEVAN_QA_TILTED_HAND_CLEAN_TABLE_PASSED");
            if (FindObjectsByType<Button>(FindObjectsSortMode.None).Any(b => b.GetComponentInChildren<Text>()?.text == "CONTEKAN POIN")) throw new System.Exception("Old cheat button still present");
            // The advice panel must show text mentioning "Nine Gates", and the "Usulan kanan"
            // object must have a positive anchored x.
            FindButton("USULAN FORMASI").onClick.Invoke(); yield return new WaitForSeconds(0.5f);
            Capture("SelvoTec-v12-advice.png");
            if (FindObjectsByType<RawImage>(FindObjectsSortMode.None).Any(i => i.texture && i.texture.name.StartsWith("PointMahjong"))) throw new System.Exception("Old point images still present");
            if (GameObject.Find("Usulan kanan").GetComponent<RectTransform>().anchoredPosition.x <= 0) throw new System.Exception("Advice must stay right");
            if (!FindObjectsByType<Text>(FindObjectsSortMode.None).Any(t => t.text.Contains("Nine Gates"))) throw new System.Exception("Nine Gates guidance missing");
            Debug.Log("LORVEVAN_QA_UNIFIED_ADVICE_PASSED");
            // After checking the chat controls, the chat panel is hidden directly so it does not
            // cover the venue screen.
            FindButton("OBROLAN").onClick.Invoke(); yield return null;
            if (GameObject.Find("Table chat") == null || FindButton("KIRIM") == null || FindButton("HEBAT!") == null) throw new System.Exception("Chat panel missing");
            Capture("SelvoTec-v21-chat.png");
            GameObject.Find("Table chat").SetActive(false);
            app.OpenVenues(); yield return null;
            if (FindButton("GUNAKAN LOKASI") == null || FindButton("CARI") == null || FindButton("PUNYA TEMPAT? DAFTAR LORVEVAN BISNIS") == null)
                throw new System.Exception("Venue consent/city controls missing");
            Capture("SelvoTec-v21-venues.png");
            Debug.Log("LORVEVAN_QA_SOCIAL_VENUE_UI_PASSED");
            // Application.Quit ends a player build and is ignored in the Editor.
            Application.Quit();
        }

        /// <summary>
        /// Matches the exact text of a Button's child Text. First throws InvalidOperationException
        /// when nothing matches, and that ends the calling coroutine.
        /// </summary>
        Button FindButton(string text)
        {
            return FindObjectsByType<Button>(FindObjectsSortMode.None).First(b => b.GetComponentInChildren<Text>()?.text == text);
        }

        /// <summary>
        /// Temporarily renders the first Canvas through the main camera so UI is included, saves
        /// one 1600x900 frame as a PNG, then restores the canvas's mode, camera and plane distance.
        /// </summary>
        void Capture(string name = "SelvoTec-v12-verified.png")
        {
            var overlayCamera = Camera.main;
            var canvas = FindFirstObjectByType<Canvas>();
            var previousMode = canvas.renderMode;
            var previousWorldCamera = canvas.worldCamera;
            float previousPlaneDistance = canvas.planeDistance;
            // ScreenSpaceCamera at plane distance 1 puts the UI in front of the scene, so it
            // appears in the camera render.
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = overlayCamera;
            canvas.planeDistance = 1;
            Canvas.ForceUpdateCanvases();
            var target = new RenderTexture(1600, 900, 24);
            overlayCamera.targetTexture = target;
            overlayCamera.Render();
            // ReadPixels reads from RenderTexture.active, so the target must be made active first.
            RenderTexture.active = target;
            var shot = new Texture2D(1600, 900, TextureFormat.RGB24, false);
            shot.ReadPixels(new Rect(0, 0, 1600, 900), 0, 0);
            shot.Apply();
            // The name is joined to "../" from the Assets folder, so screenshots land in the
            // project folder.
            File.WriteAllBytes(Path.GetFullPath(Path.Combine(Application.dataPath, "../" + name)), shot.EncodeToPNG());
            // The camera is detached from the target and both textures are destroyed, so repeated
            // captures leave no off-screen target in place.
            overlayCamera.targetTexture = null;
            RenderTexture.active = null;
            Destroy(shot);
            Destroy(target);
            canvas.renderMode = previousMode;
            canvas.worldCamera = previousWorldCamera;
            canvas.planeDistance = previousPlaneDistance;
            Canvas.ForceUpdateCanvases();
        }
    }
}
