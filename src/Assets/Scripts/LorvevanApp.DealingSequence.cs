/*
 * Runs an interactive table setup as one Unity coroutine. The player counts wall stacks, rolls
 * dice to find the dealer and sees the four winds assigned. A second roll splits off the buntut,
 * then the player drags tiles from the wall head to each seat, makes five extra picks and replaces
 * flowers from the buntut. Each phase redraws the 3D table between table.BeginLayout and
 * table.EndLayout and lays screen-space buttons, zones and a bobbing arrow over it, re-projecting
 * their world anchors with ProjWorld every frame. The phases share fields of the partial class
 * (dealingOrder, dealingWallOrder, dealingHead, dealingDeck, dealingTileFaces, dealingCount,
 * dealingRemovedSlots and the buntut counters), and phase 4 calls InitDealingWall and
 * InitDealingDeck before the dealing phases read them. After each wait DealingActive is rechecked,
 * and the coroutine ends as soon as it is false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SelvoTec
{
    public partial class LorvevanApp : MonoBehaviour
    {
        /// <summary>
        /// Waits for taps and drags by yielding null once per frame and paces messages with
        /// WaitForSecondsRealtime, so those pauses ignore Time.timeScale.
        /// </summary>
        IEnumerator DealingSequence()
        {
            // Unseeded, so the buntut dice and the deck built in InitDealingDeck differ from run
            // to run; the first dice pair below does not use it.
            var rng = new System.Random();
            // Seat 0 is the local player with an empty name; seats 1 to 3 are flagged as bots.
            table.UpdateCharacterSeats(new[]
            {
                new TableScene.SeatInfo { name = "", bot = false },
                new TableScene.SeatInfo { name = "PAN", bot = true },
                new TableScene.SeatInfo { name = "WEN", bot = true },
                new TableScene.SeatInfo { name = "YUNG", bot = true },
            }, 0, null);
            table.BeginLayout();
            // Draws all 144 wall slots. Slot 2s is the bottom and 2s+1 the top tile of stack s, so
            // this is 72 two-tile stacks.
            table.Wall(Enumerable.Range(0, 144).ToArray(), 0);
            table.EndLayout();

            // ═══ PHASE 1: Stack Count — tap each interactive stack ═══
            dealingInstruction.text = "Ikuti panah — sentuh tumpuk tile untuk menghitung.";
            dealingCounter.gameObject.SetActive(true);
            dealingCounter.text = "0";
            dealingArrow.gameObject.SetActive(true);

            // Counts stacks 0 to 17; 18 stacks of 2 tiles give the 36 tiles the message at c == 17
            // states.
            int c = 0;
            while (c < 18)
            {
                // Slot c*2 is the bottom tile of stack c and serves only as the anchor for the tap
                // target.
                Vector3 stackWorld = table.WallPosition(c * 2, 0);
                // A new faint tap target is made for each stack and destroyed after its tap, so
                // only one exists at a time.
                var stackBtn = Box(dealingRoot, 0, 0, 55, 65, new Color(1, 0.85f, 0.3f, 0.12f));
                stackBtn.raycastTarget = true;
                bool stackTapped = false;
                // The lambda captures this iteration's own stackTapped, so a click can only
                // complete the stack it was made for.
                stackBtn.gameObject.AddComponent<Button>().onClick.AddListener(() => stackTapped = true);
                dealingInstruction.text = c == 0 ? "Sentuh tumpuk tile pertama di kanan." : $"Tumpuk ke-{c} ✓ — sentuh tumpuk berikutnya.";

                // Re-projects every frame so button and arrow follow the stack if the camera
                // moves; the arrow bobs between 37 and 53 px above it at 4 rad/s of unscaled time.
                while (DealingActive && !stackTapped)
                {
                    Vector2 sp = ProjWorld(stackWorld + Vector3.up * 0.25f);
                    stackBtn.rectTransform.anchoredPosition = sp;
                    dealingArrow.anchoredPosition = sp + new Vector2(0, 45 + Mathf.Sin(Time.unscaledTime * 4f) * 8f);
                    yield return null;
                }
                // The abort pattern used after every wait in this method: leave as soon as
                // DealingActive is false.
                if (!DealingActive) yield break;

                Destroy(stackBtn.gameObject);
                dealingCounter.text = $"{c + 1}";
                // Runs only on the final pass, c == 17, which is the 18th tap.
                if (c == 17) dealingInstruction.text = "18 tumpuk! Tiap tumpuk 2 tile = 36 tile per pemain.";
                Click();
                c++;
            }
            dealingArrow.gameObject.SetActive(false);
            // The mode can end during a realtime pause, so DealingActive is checked again before
            // the counter is hidden.
            yield return new WaitForSecondsRealtime(2.5f);
            if (!DealingActive) yield break;
            dealingCounter.gameObject.SetActive(false);

            // ═══ PHASE 2: Dice — decide the winds (dealer) ═══
            HideAll();
            dealingInstruction.text = "Sentuh dadu di tengah meja untuk menentukan angin (dealer).";
            dealingDiceBtn.gameObject.SetActive(true);
            // WaitTap runs as a nested coroutine, and DealingActive is checked once it returns.
            yield return WaitTap();
            if (!DealingActive) yield break;
            dealingDiceBtn.gameObject.SetActive(false);
            // Fixed values, not rng. The sum is always 8, so the counting loop ends at c = 8 on
            // seat 8 % 4 = 0 (ANDA), the seat phase 3 then presents as TUNG.
            int d1a = 3, d1b = 5;
            // Lets the tutorial drive the dice for the spin; an abort during the spin clears the
            // flag before leaving.
            table.tutorialDrivesDice = true;
            dealingInstruction.text = "Melempar dadu...";
            // The spin is timed with scaled Time.time for 1.5 s, unlike the realtime waits
            // elsewhere.
            float spinStart = Time.time;
            while (Time.time - spinStart < 1.5f) { table.TutorialDiceSpin(Time.time); yield return null; if (!DealingActive) { table.tutorialDrivesDice = false; yield break; } }
            table.TutorialDiceShow(d1a, d1b);
            Click();
            int diceSum = d1a + d1b;

            dealingInstruction.text = $"Dadu: {d1a} + {d1b} = {diceSum}. Hitung {diceSum} langkah berlawanan arah jarum jam mulai dari KANAN.";
            yield return new WaitForSecondsRealtime(2.0f);
            if (!DealingActive) yield break;

            // Interactive directional counting: 1=right, 2=across, 3=left, 4=self (counter-clockwise)
            string[] seatLabels = { "ANDA", "KANAN", "SEBERANG", "KIRI" };
            // Indexed like seatLabels: 0 on -z, 1 on +x, 2 on +z, 3 on -x, all 2.63 from the
            // centre and 0.8 above the table surface.
            Vector3[] wallAbove = {
                new Vector3(0, table.SurfaceY + 0.8f, -2.63f),
                new Vector3(2.63f, table.SurfaceY + 0.8f, 0),
                new Vector3(0, table.SurfaceY + 0.8f, 2.63f),
                new Vector3(-2.63f, table.SurfaceY + 0.8f, 0),
            };

            dealingArrow.gameObject.SetActive(true);
            // Reuses c from phase 1; starting at 1 makes the first count land on seat 1 rather
            // than on the player.
            for (c = 1; c <= diceSum; c++)
            {
                // Counter-clockwise by modulo: c = 1, 2, 3, 4, 5 gives seats 1, 2, 3, 0, 1.
                int seat = c % 4;
                // A labelled "hitung c" button is placed above the wall of the seat being counted
                // and destroyed after its tap.
                var stackBtn = Box(dealingRoot, 0, 0, 160, 50, new Color(0.06f, 0.28f, 0.25f, 0.92f));
                stackBtn.raycastTarget = true;
                bool cTapped = false;
                Label(stackBtn.transform, $"hitung {c}", 0, 0, 150, 40, 20, gold, TextAnchor.MiddleCenter, true);
                stackBtn.gameObject.AddComponent<Button>().onClick.AddListener(() => cTapped = true);
                dealingInstruction.text = $"Sentuh 'hitung {c}' di {seatLabels[seat]}";

                while (DealingActive && !cTapped)
                {
                    Vector2 bp = ProjWorld(wallAbove[seat]);
                    stackBtn.rectTransform.anchoredPosition = bp;
                    dealingArrow.anchoredPosition = bp + new Vector2(0, 40 + Mathf.Sin(Time.unscaledTime * 4f) * 8f);
                    yield return null;
                }
                if (!DealingActive) yield break;

                Click();
                Destroy(stackBtn.gameObject);
                // Only the final count, c == diceSum, is shown in green with the seat it landed
                // on; earlier counts are white.
                dealingFeedback.color = c == diceSum ? new Color(0.4f, 1f, 0.5f) : white;
                dealingFeedback.text = c == diceSum ? $"Hitungan ke-{diceSum} jatuh di {seatLabels[seat]}!" : $"{c} — {seatLabels[seat]}";

            }
            dealingArrow.gameObject.SetActive(false);
            yield return new WaitForSecondsRealtime(1.5f);
            if (!DealingActive) yield break;

            // ═══ PHASE 3: Wind stones ═══
            dealingWinds = new string[4];
            // Winds are copied in fixed order, so seat s gets windNames[s]. With dealingOrder set
            // to the identity here, rel in phase 5 equals the wind index.
            for (int s = 0; s < 4; s++) dealingWinds[s] = windNames[s];
            dealingOrder = new[] { 0, 1, 2, 3 };

            string[] windTileFaces = { "E", "S", "W", "N" };
            // One wind tile in front of each seat, 3.15 from the centre along the same axes as
            // wallAbove.
            Vector3[] windTileWorld = {
                new Vector3(0, 0, -3.15f),
                new Vector3(3.15f, 0, 0),
                new Vector3(0, 0, 3.15f),
                new Vector3(-3.15f, 0, 0),
            };
            // Stores the array itself in windTilePos, not a copy.
            windTilePos = windTileWorld;

            // Redraws the full wall plus the four wind tiles (keys windtile:0 to windtile:3) in
            // one layout pass.
            table.BeginLayout();
            table.Wall(Enumerable.Range(0, 144).ToArray(), 0);
            for (int s = 0; s < 4; s++) table.Place($"windtile:{s}", windTileFaces[s], windTileWorld[s], Quaternion.identity, false, 0.82f, true);
            table.EndLayout();

            string[] windTranslate = { "TUNG\nTimur (East)", "NAN\nSelatan (South)", "SHI\nBarat (West)", "PEI\nUtara (North)" };
            dealingInstruction.text = "Mata angin ditentukan dari posisi TUNG...";
            // Reveals one seat at a time. Seat 0 gets a larger caption, green feedback and a 2.5 s
            // pause; the others get 1.2 s.
            for (int s = 0; s < 4; s++)
            {
                Vector2 sp = ProjWorld(windTileWorld[s] + Vector3.up * 0.6f);
                var bg = Box(dealingRoot, sp.x, sp.y, 220, 80, new Color(0.02f, 0.08f, 0.07f, 0.9f));
                bg.raycastTarget = false;
                Label(bg.transform, windTranslate[s], 0, 0, 210, 70, s == 0 ? 30 : 24, white, TextAnchor.MiddleCenter, true).raycastTarget = false;
                // The wind HUD labels are placed 50 px below each tile's projection once here, not
                // per frame.
                dealingWindHud[s].text = windNames[s];
                dealingWindHud[s].rectTransform.anchoredPosition = sp + new Vector2(0, -50);
                dealingWindHud[s].gameObject.SetActive(true);
                dealingFeedback.color = s == 0 ? new Color(0.4f, 1f, 0.5f) : white;
                dealingFeedback.text = s == 0 ? "ANDA adalah TUNG — dealer, jalan pertama!" : seatLabels[s] + " adalah " + windNames[s];
                Click();
                yield return new WaitForSecondsRealtime(s == 0 ? 2.5f : 1.2f);
                if (!DealingActive) yield break;
                Destroy(bg.gameObject);
            }
            dealingInstruction.text = "Semua mata angin ditentukan. TUNG = dealer, jalan pertama.";
            yield return new WaitForSecondsRealtime(2f);
            dealingFeedback.text = "";
            if (!DealingActive) yield break;

            // Clears the overlay and then shows the wind labels, in that order, before the buntut
            // roll.
            HideAll();
            ShowWinds(true);

            // ═══ PHASE 4: Buntut dice ═══
            dealingInstruction.text = "Sentuh dadu untuk menentukan BUNTUT (tile cadangan).";
            dealingDiceBtn.gameObject.SetActive(true);
            yield return WaitTap();
            if (!DealingActive) yield break;
            dealingDiceBtn.gameObject.SetActive(false);
            // Real random values this time: each die is 1 to 6, so dsum ranges from 2 to 12.
            int d2a = rng.Next(1, 7), d2b = rng.Next(1, 7);
            int dsum = d2a + d2b;
            table.tutorialDrivesDice = true;
            dealingInstruction.text = "Melempar dadu...";
            float spin2 = Time.time;
            while (Time.time - spin2 < 1.5f) { table.TutorialDiceSpin(Time.time); yield return null; if (!DealingActive) { table.tutorialDrivesDice = false; yield break; } }
            table.TutorialDiceShow(d2a, d2b);
            Click();
            dealingInstruction.text = $"Dadu: {d2a} + {d2b} = {dsum}. Hitung {dsum} tumpuk dari KIRI dinding TUNG (Anda).";
            yield return new WaitForSecondsRealtime(2.0f);
            if (!DealingActive) yield break;

            // The counter and arrow from phase 1 are reused and reset to 0.
            dealingCounter.gameObject.SetActive(true);
            dealingCounter.text = "0";
            dealingArrow.gameObject.SetActive(true);
            dealingFeedback.color = white;
            dealingFeedback.text = "Hitung dari KIRI dinding TUNG.";

            // Counts back from the far end of the first 18 stacks: c = 1 is stack 17, and c = dsum
            // is stack 18 - dsum.
            for (c = 1; c <= dsum; c++)
            {
                int sidx = 17 - (c - 1); // 17, 16, 15, ..., 0
                Vector3 stackWorld = table.WallPosition(sidx * 2, 0);
                var stackBtn = Box(dealingRoot, 0, 0, 55, 65, new Color(1f, 0.85f, 0.3f, 0.12f));
                stackBtn.raycastTarget = true;
                bool sTapped = false;
                stackBtn.gameObject.AddComponent<Button>().onClick.AddListener(() => sTapped = true);
                dealingInstruction.text = $"Sentuh tumpuk ke-{c} dari {dsum}";

                while (DealingActive && !sTapped)
                {
                    Vector2 sp = ProjWorld(stackWorld + Vector3.up * 0.25f);
                    stackBtn.rectTransform.anchoredPosition = sp;
                    dealingArrow.anchoredPosition = sp + new Vector2(0, 45 + Mathf.Sin(Time.unscaledTime * 4f) * 8f);
                    yield return null;
                }
                if (!DealingActive) yield break;

                Destroy(stackBtn.gameObject);
                dealingCounter.text = $"{c}";
                Click();
            }
            dealingCounter.gameObject.SetActive(false);
            dealingArrow.gameObject.SetActive(false);

            // The break stack is the dsum-th stack counted, and destStack the one counted just
            // before it. For dsum = 8 that gives moveStack 10 and destStack 11; for dsum = 2, 16
            // and 17.
            int moveStack = 17 - (dsum - 1);
            int destStack = 17 - (dsum - 2);
            dealingInstruction.text = $"Angkat 2 tile dari tumpuk ke-{dsum}, taruh di atas tumpuk ke-{dsum - 1}.";
            dealingFeedback.color = new Color(0.4f, 1f, 0.5f);
            dealingFeedback.text = $"Tumpuk ke-{dsum - 1} sekarang punya 4 tile — ini penanda BUNTUT.";
            yield return new WaitForSecondsRealtime(1.0f);

            // Remove break stack from wall and move its 2 tiles to cover dsum-1.
            buntutMoveStack = moveStack;
            buntutDestStack = destStack;
            currentBuntutStack = destStack;          // buntut starts on the busted stack

            // Both slots of moveStack are removed from the 0..143 list, so the wall is drawn
            // without that stack.
            var filteredWall = new List<int>(Enumerable.Range(0, 144));
            filteredWall.Remove(moveStack * 2);
            filteredWall.Remove(moveStack * 2 + 1);
            table.BeginLayout();
            table.Wall(filteredWall.ToArray(), 0);
            // Place moved tiles on the busted stack (dsum-1) as buntut
            PlaceBuntutTiles();
            table.EndLayout();
            yield return new WaitForSecondsRealtime(3f);
            if (!DealingActive) yield break;

            // dealingBreakStack is assigned just before InitDealingWall, and the deck is built
            // right after, both ahead of the RemainingSlots redraw.
            dealingBreakStack = moveStack;
            InitDealingWall();

            // Build deck
            InitDealingDeck(rng);

            // Place wall without moved tiles
            table.BeginLayout();
            // From here on the wall is drawn from RemainingSlots instead of a literal range.
            table.Wall(RemainingSlots(), 0);
            PlaceBuntutTiles(); // visible buntut on busted stack
            table.EndLayout();

            dealingInstruction.text = "BUNTUT ditentukan. KEPALA = sisi kanan, tempat mengambil tile untuk dibagikan.";
            dealingArrow.gameObject.SetActive(true);
            dealingFeedback.text = "KEPALA = ambil tile dari sini. BUNTUT = tile cadangan (tidak dibagikan).";
            yield return new WaitForSecondsRealtime(4f);
            if (!DealingActive) yield break;
            dealingFeedback.text = "";

            // ═══ PHASE 5: Interactive dealing — 4 per wind, 3 rounds each (0-indexed TUNG NAN SHI PEI) ═══
            Vector3[] dropWorld = {
                new Vector3(0, table.SurfaceY + 0.3f, -3.13f),
                new Vector3(3.65f, table.SurfaceY + 0.3f, 0),
                new Vector3(0, table.SurfaceY + 0.3f, 3.13f),
                new Vector3(-3.65f, table.SurfaceY + 0.3f, 0),
            };

            // Three rounds of four seats call DealToSeat 12 times with 4, three times per seat.
            for (int round = 0; round < 3; round++)
            {
                for (int seat = 0; seat < 4; seat++) // seat = WIND order: TUNG=0 NAN=1 SHI=2 PEI=3
                {
                    int rel = dealingOrder[seat]; // WIND->position mapping (dynamic)
                    // Each turn clears the overlay and redraws winds and counts before its widgets
                    // are built.
                    HideAll(); ShowWinds(true); RefreshCounts();
                    dealingInstruction.text = $"Putaran {round + 1}/3 — Geser 4 tile dari KEPALA ke area {windNames[seat]} ({seatLabels[rel]}).";

                    // Read fresh each turn: the drag source is the stack at
                    // dealingWallOrder[dealingHead].
                    int wallIdx = dealingWallOrder[dealingHead];
                    Vector3 stackWorld = table.WallPosition(wallIdx * 2, 0) + Vector3.up * 0.3f;

                    // All 4 zones for easy dragging
                    Image[] zones = new Image[4];
                    RectTransform[] zoneRects = new RectTransform[4];
                    for (int z = 0; z < 4; z++)
                    {
                        bool isTarget = (z == rel);
                        var zone = Box(dealingRoot, 0, 0, 140, 50, isTarget ? new Color(0.06f, 0.35f, 0.28f, 0.85f) : new Color(0.1f, 0.1f, 0.1f, 0.4f));
                        Label(zone.transform, windNames[z] + "\n" + seatLabels[z], 0, 0, 130, 44, isTarget ? 20 : 14, isTarget ? gold : muted, TextAnchor.MiddleCenter, true);
                        zone.raycastTarget = false;
                        zones[z] = zone;
                        zoneRects[z] = zone.rectTransform;
                    }

                    var stackBtn = Box(dealingRoot, 0, 0, 75, 40, new Color(0.97f, 0.95f, 0.88f, 0.9f));
                    Label(stackBtn.transform, "4 tile", 0, 0, 70, 30, 14, new Color(0.06f, 0.1f, 0.09f), TextAnchor.MiddleCenter, true);
                    stackBtn.raycastTarget = true;
                    dealingArrow.gameObject.SetActive(true);

                    bool dealt = false;
                    bool isDragging = false;

                    // Polls UnityEngine.Input directly instead of UI events. A press within 80 px
                    // of the stack starts a drag, the piece follows the pointer while held, and a
                    // release within 100 px of the target drop point completes the turn.
                    while (DealingActive && !dealt)
                    {
                        Vector2 stackPos = ProjWorld(stackWorld);
                        Vector2 dropPos = ProjWorld(dropWorld[rel]);
                        for (int z = 0; z < 4; z++)
                            zoneRects[z].anchoredPosition = ProjWorld(dropWorld[z]);
                        dealingArrow.anchoredPosition = dropPos + new Vector2(0, 40 + Mathf.Sin(Time.unscaledTime * 4f) * 8f);

                        // Unless it is being dragged, the piece snaps back to the head stack each
                        // frame.
                        if (!isDragging) stackBtn.rectTransform.anchoredPosition = stackPos;

                        // Drag with mouse or touch
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(dealingRoot, UnityEngine.Input.mousePosition, null, out Vector2 mp);
                        if (UnityEngine.Input.GetMouseButtonDown(0) && Vector2.Distance(mp, stackPos) < 80)
                            isDragging = true;
                        if (isDragging && UnityEngine.Input.GetMouseButton(0))
                            stackBtn.rectTransform.anchoredPosition = mp;
                        if (isDragging && UnityEngine.Input.GetMouseButtonUp(0))
                        {
                            // Any other release ends the drag. The red message appears only if the
                            // release is within 100 px of another seat's drop point; otherwise
                            // nothing is shown and the piece returns next frame.
                            if (Vector2.Distance(mp, dropPos) < 100) dealt = true;
                            else
                            {
                                bool nearAny = false;
                                for (int z = 0; z < 4; z++) if (z != rel && Vector2.Distance(mp, ProjWorld(dropWorld[z])) < 100) nearAny = true;
                                if (nearAny) { dealingFeedback.color = new Color(1, 0.4f, 0.3f); dealingFeedback.text = "Bukan! Geser ke area " + windNames[seat] + " (" + seatLabels[rel] + ")."; }
                                isDragging = false;
                            }
                        }

                        yield return null;
                    }
                    if (!DealingActive) yield break;

                    Destroy(stackBtn.gameObject);
                    for (int z = 0; z < 4; z++) Destroy(zones[z].gameObject);
                    dealingArrow.gameObject.SetActive(false);
                    Click();
                    // DealToSeat is called with the relative seat only after the widgets are gone.
                    DealToSeat(rel, 4);
                    ShowWinds(true);
                    // The feedback line shows the last four faces in the seat's list together with
                    // its count.
                    var pickedTiles = dealingTileFaces[rel].Skip(dealingCount[rel] - 4).Take(4).ToArray();
                    dealingFeedback.color = new Color(0.4f, 1f, 0.5f);
                    dealingFeedback.text = $"{windNames[seat]}: {string.Join(", ", pickedTiles)}  (total {dealingCount[rel]})";
                    yield return new WaitForSecondsRealtime(1.0f);
                    dealingFeedback.text = "";
                }
            }

            // ═══ PHASE 6: Extra picks from the head stacks ═══
            int firstStack = dealingWallOrder[dealingHead], secondStack = dealingWallOrder[dealingHead + 1], thirdStack = dealingWallOrder[dealingHead + 2];
            // Odd slots are top tiles and even slots bottom tiles, per the inline notes.
            int[] pickSlots = {
                firstStack * 2 + 1,     // LONCAT 1: top of the first (head) stack -> TUNG
                thirdStack * 2 + 1,     // LONCAT 2: top of the third stack (skip second) -> TUNG
                firstStack * 2,         // NAN: bottom of the head stack
                secondStack * 2 + 1,    // SHI: top of the second stack
                secondStack * 2,        // PEI: bottom of the second stack
            };
            // Target seats; seat 0 is TUNG, the dealer.
            int[] pickTargets = { 0, 0, 1, 2, 3 };
            string[] pickLabels = {
                "LONCAT 1 — Ambil tile ATAS tumpuk pertama. Geser ke area TUNG.",
                "LONCAT 2 — Loncat 1 tumpuk! Ambil tile ATAS tumpuk ketiga. Geser ke area TUNG.",
                "NAN — Ambil tile BAWAH tumpuk pertama. Geser ke area NAN.",
                "SHI — Ambil tile ATAS tumpuk kedua (yang diloncati). Geser ke area SHI.",
                "PEI — Ambil tile BAWAH tumpuk kedua. Geser ke area PEI.",
            };

            for (int pn = 0; pn < 5; pn++)
            {
                HideAll(); ShowWinds(true); RefreshCounts();
                int pSlot = pickSlots[pn];
                int pRel = pickTargets[pn];
                // Top tiles (odd slots) are lifted 0.15 so the drag piece sits on the upper layer.
                Vector3 pickWorld = table.WallPosition(pSlot, 0) + Vector3.up * (pSlot % 2 == 1 ? 0.15f : 0f);
                Vector3 playerDrop = dropWorld[pRel];
                dealingInstruction.text = pickLabels[pn];

                var targetZone = Box(dealingRoot, 0, 0, 140, 50, new Color(0.06f, 0.35f, 0.28f, 0.85f));
                Label(targetZone.transform, windNames[pRel] + "\n" + seatLabels[pRel], 0, 0, 130, 44, 20, gold, TextAnchor.MiddleCenter, true);
                targetZone.raycastTarget = false;

                var dragEl = Box(dealingRoot, 0, 0, 55, 35, new Color(0.97f, 0.95f, 0.88f, 0.9f));
                Label(dragEl.transform, $"{pn + 1}", 0, 0, 50, 28, 16, new Color(0.06f, 0.1f, 0.09f), TextAnchor.MiddleCenter, true);
                dragEl.raycastTarget = true;
                dealingArrow.gameObject.SetActive(true);

                bool pickDealt = false, pickDragging = false;
                while (DealingActive && !pickDealt)
                {
                    Vector2 pickPos = ProjWorld(pickWorld);
                    Vector2 dropPos = ProjWorld(playerDrop);
                    targetZone.rectTransform.anchoredPosition = dropPos;
                    dealingArrow.anchoredPosition = pickPos + new Vector2(0, 40 + Mathf.Sin(Time.unscaledTime * 4f) * 8f);

                    if (!pickDragging) dragEl.rectTransform.anchoredPosition = pickPos;

                    RectTransformUtility.ScreenPointToLocalPointInRectangle(dealingRoot, UnityEngine.Input.mousePosition, null, out Vector2 mp);
                    // Same grab and drop distances as phase 5, but with no wrong-zone message,
                    // since only the target zone exists.
                    if (UnityEngine.Input.GetMouseButtonDown(0) && Vector2.Distance(mp, pickPos) < 80) pickDragging = true;
                    if (pickDragging && UnityEngine.Input.GetMouseButton(0)) dragEl.rectTransform.anchoredPosition = mp;
                    if (pickDragging && UnityEngine.Input.GetMouseButtonUp(0))
                    {
                        if (Vector2.Distance(mp, dropPos) < 100) pickDealt = true;
                        else pickDragging = false;
                    }
                    yield return null;
                }
                if (!DealingActive) yield break;

                Destroy(dragEl.gameObject); Destroy(targetZone.gameObject);
                dealingArrow.gameObject.SetActive(false);
                Click();

                // Deal: remove tile from wall, add tile face to the player's hand.
                dealingRemovedSlots.Add(pSlot);
                // The deck is taken from the front. If it is empty the face falls back to "1m",
                // and the seat's count still rises.
                string pFace = dealingDeck.Count > 0 ? dealingDeck[0] : "1m";
                if (dealingDeck.Count > 0) dealingDeck.RemoveAt(0);
                dealingTileFaces[pRel].Add(pFace);
                dealingCount[pRel]++;

                table.BeginLayout();
                table.Wall(RemainingSlots(), 0);
                PlaceBuntutTiles();
                // Redraws every hand from dealingTileFaces and dealingCount, skipping seats with a
                // count of 0.
                for (int rd = 0; rd < 4; rd++)
                {
                    int cnt = dealingCount[rd];
                    if (cnt == 0) continue;
                    for (int i = 0; i < cnt; i++)
                    {
                        // Centres the row on 0 with 0.36 spacing: for cnt = 13, i = 0 gives -2.16
                        // and i = 12 gives +2.16.
                        float px = (i - (cnt - 1) / 2f) * 0.36f;
                        // If a face list is shorter than its count, the missing entries are drawn
                        // as "E".
                        string face = i < dealingTileFaces[rd].Count ? dealingTileFaces[rd][i] : "E";
                        // Keys are dealt:seat:index. Seat 0 is tilted 25 degrees about X, and
                        // seats 1, 2 and 3 are turned -90, 180 and 90 degrees about Y; the last
                        // argument is true only for the final tile in each row.
                        table.Place(
                            $"dealt:{rd}:{i}",
                            face,
                            table.SeatPosition(rd, px),
                            Quaternion.Euler(
                                rd == 0 ? 25 : 0,
                                rd == 0 ? 0 : rd == 1 ? -90 : rd == 2 ? 180 : 90,
                                0),
                            false,
                            0.82f,
                            i >= cnt - 1);
                    }
                }
                table.EndLayout();
                RefreshCounts();
                dealingFeedback.color = new Color(0.4f, 1f, 0.5f);
                dealingFeedback.text = $"{windNames[pRel]} dapat: {pFace}  (total {dealingCount[pRel]} tile)";
                yield return new WaitForSecondsRealtime(1.5f);
                if (!DealingActive) yield break;
                dealingFeedback.text = "";
            }

            // ═══ PHASE 7: FLOWER replacement — opened, then replaced from BUNTUT ═══
            var flowerSet = new HashSet<string> { "plum", "orchid", "chrysanthemum", "bamboo", "spring", "summer", "autumn", "winter" };
            // Opened flowers pile up across seats, and RebuildFlowerScene receives the whole list
            // each time.
            var openedFlowers = new List<(int rel, string tile)>();

            // Seats are checked from 0 to 3, and each opens at most one flower here. FindIndex
            // returns the first face found in flowerSet, and a seat with none is skipped.
            for (int rel = 0; rel < 4; rel++)
            {
                int flowerIndex = dealingTileFaces[rel].FindIndex(t => flowerSet.Contains(t));
                if (flowerIndex < 0) continue;
                string flower = dealingTileFaces[rel][flowerIndex];

                // Step 1: open the flower (remove from hand, lay on table).
                HideAll(); ShowWinds(true); RefreshCounts();
                dealingInstruction.text = "Cek tangan " + windNames[rel] + " — ada BUNGA (" + flower + ")! Sentuh bunga untuk membukanya.";
                dealingFeedback.color = new Color(1f, 0.83f, 0.35f);
                dealingFeedback.text = "Bunga harus DIBUKA (diletakkan terbuka di meja).";
                int handCount = dealingCount[rel];
                // Same centring as the hand layout, using the count before removal, so the button
                // lands on the flower's drawn position.
                float fpx = (flowerIndex - (handCount - 1) / 2f) * 0.36f;
                Vector3 fWorld = table.SeatPosition(rel, fpx) + Vector3.up * 0.4f;

                var dragEl = Box(dealingRoot, 0, 0, 80, 45, new Color(0.94f, 0.56f, 0.18f, 0.9f));
                // Names longer than 6 characters are cut to 5: chrysanthemum shows as chrys, while
                // the six-letter names appear whole.
                Label(dragEl.transform, flower.Length > 6 ? flower.Substring(0, 5) : flower, 0, 0, 74, 36, 13, new Color(0.08f, 0.1f, 0.09f), TextAnchor.MiddleCenter, true);
                dragEl.raycastTarget = true;
                bool flowerTapped = false;
                // Opening is a tap on a button, not a drag; the button follows the flower's
                // projection until tapped.
                dragEl.gameObject.AddComponent<Button>().onClick.AddListener(() => flowerTapped = true);
                dealingArrow.gameObject.SetActive(true);

                while (DealingActive && !flowerTapped)
                {
                    Vector2 fp = ProjWorld(fWorld);
                    dragEl.rectTransform.anchoredPosition = fp;
                    dealingArrow.anchoredPosition = fp + new Vector2(0, 40 + Mathf.Sin(Time.unscaledTime * 4f) * 8f);
                    yield return null;
                }
                if (!DealingActive) yield break;

                Destroy(dragEl.gameObject);
                dealingArrow.gameObject.SetActive(false);
                Click();
                // Removal uses the index found earlier, and the face list and the count both drop
                // by one before the flower is recorded.
                dealingTileFaces[rel].RemoveAt(flowerIndex);
                dealingCount[rel]--;
                openedFlowers.Add((rel, flower));
                RebuildFlowerScene(openedFlowers);
                dealingFeedback.color = new Color(0.4f, 1f, 0.5f);
                dealingFeedback.text = "Bunga " + flower + " dibuka di meja! Sekarang ambil pengganti dari BUNTUT.";
                dealingInstruction.text = "Geser tile dari BUNTUT ke area " + windNames[rel] + ".";
                yield return new WaitForSecondsRealtime(2f);
                if (!DealingActive) yield break;

                // Step 2: take ONE replacement from the BUNTUT stack.
                Vector3 wallWorld = table.WallPosition(currentBuntutStack * 2, 0) + Vector3.up * 0.55f;
                var wBtn = Box(dealingRoot, 0, 0, 55, 35, new Color(0.97f, 0.95f, 0.88f, 0.9f));
                Label(wBtn.transform, "?", 0, 0, 50, 28, 16, new Color(0.06f, 0.1f, 0.09f), TextAnchor.MiddleCenter, true);
                wBtn.raycastTarget = true;
                var dropZone = Box(dealingRoot, 0, 0, 140, 50, new Color(0.06f, 0.35f, 0.28f, 0.85f));
                Label(dropZone.transform, windNames[rel] + "\n" + seatLabels[rel], 0, 0, 130, 44, 18, gold, TextAnchor.MiddleCenter, true);
                dropZone.raycastTarget = false;
                dealingArrow.gameObject.SetActive(true);

                bool dealt2 = false, dragging2 = false;
                while (DealingActive && !dealt2)
                {
                    Vector2 wp = ProjWorld(wallWorld);
                    Vector2 dz = ProjWorld(dropWorld[rel]);
                    dropZone.rectTransform.anchoredPosition = dz;
                    dealingArrow.anchoredPosition = wp + new Vector2(0, 35 + Mathf.Sin(Time.unscaledTime * 4f) * 8f);

                    if (!dragging2) wBtn.rectTransform.anchoredPosition = wp;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(dealingRoot, UnityEngine.Input.mousePosition, null, out Vector2 mp);
                    // Looser thresholds than phases 5 and 6: 90 px to grab and 110 px to drop.
                    if (UnityEngine.Input.GetMouseButtonDown(0) && Vector2.Distance(mp, wp) < 90) dragging2 = true;
                    if (dragging2 && UnityEngine.Input.GetMouseButton(0)) wBtn.rectTransform.anchoredPosition = mp;
                    if (dragging2 && UnityEngine.Input.GetMouseButtonUp(0))
                    {
                        if (Vector2.Distance(mp, dz) < 110) dealt2 = true;
                        else dragging2 = false;
                    }
                    yield return null;
                }
                if (!DealingActive) yield break;

                Destroy(wBtn.gameObject); Destroy(dropZone.gameObject);
                dealingArrow.gameObject.SetActive(false);
                Click();
                // The replacement also comes from the front of dealingDeck with the same "1m"
                // fallback, and it is not checked for being a flower.
                string rep = dealingDeck.Count > 0 ? dealingDeck[0] : "1m";
                if (dealingDeck.Count > 0) dealingDeck.RemoveAt(0);
                dealingTileFaces[rel].Add(rep);
                dealingCount[rel]++;
                // Every second replacement uses up a buntut stack. Both its slots are recorded as
                // consumed, and currentBuntutStack moves to BuntutStack(1 + buntutTaken / 2):
                // BuntutStack(2) after the second take, BuntutStack(3) after the fourth.
                buntutTaken++;
                if (buntutTaken % 2 == 0)
                {
                    buntutConsumedWallSlots.Add(currentBuntutStack * 2);
                    buntutConsumedWallSlots.Add(currentBuntutStack * 2 + 1);
                    currentBuntutStack = BuntutStack(1 + buntutTaken / 2);
                }
                // The scene is rebuilt after the buntut counters change, so the drawn buntut
                // matches the new state.
                RebuildFlowerScene(openedFlowers);
                dealingFeedback.color = new Color(0.4f, 1f, 0.5f);
                // Used only for the text: an odd buntutTaken gives 2 + 1 = 3 tiers, an even one 2
                // + 2 = 4.
                int buntutTiers = 2 + (2 - (buntutTaken % 2));
                dealingFeedback.text = buntutTaken % 2 == 0
                    ? $"{windNames[rel]} dapat: {rep}. Tumpuk sebelah naik otomatis — buntut kembali {buntutTiers} tingkat."
                    : $"{windNames[rel]} dapat: {rep}. Buntut sisa {buntutTiers} tingkat.";
                yield return new WaitForSecondsRealtime(2.5f);
                if (!DealingActive) yield break;
            }

            // Final summary of each seat's dealingCount; the coroutine then ends without waiting
            // further.
            HideAll(); ShowWinds(true); RefreshCounts();
            dealingInstruction.text = $"Pembagian selesai! TUNG:{dealingCount[0]}, NAN:{dealingCount[1]}, SHI:{dealingCount[2]}, PEI:{dealingCount[3]} tile.";
            dealingFeedback.color = new Color(0.4f, 1f, 0.5f);
            dealingFeedback.text = "Bunga sudah dibuka dan diganti dari buntut. Permainan siap dimulai! Sentuh KELUAR.";
        }
    }
}
