using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Lorvevan.Tests
{
    /// <summary>The two tutorials of the title menu's LATIHAN MAIN entry, played through the player as a person would.</summary>
    public class TutorialTests
    {
        static Session Guided(params string[] first)
        {
            var s = new Session().AtTitle();
            s.Do(first);
            // The same label is clicked twice, first for the entry and then for the guided
            // tutorial, as LATIHAN BAGI TILE is for the dealing one.
            s.Do("click LATIHAN MAIN", "click LATIHAN MAIN");
            return s;
        }

        static bool Idle(Session s) => !s.Game.Busy && !s.Game.InputPending;
        /// <summary>
        /// A highlighted target means the tutorial is waiting for the player.
        /// </summary>
        static bool Waiting(Session s) => Idle(s) && GameObject.Find("Tutorial target highlight") != null;

        /// <summary>The screen shows the element, already moved from the centre, where it is first drawn, onto its place.</summary>
        static bool Placed(Session s, string line) => s.Screen.Contains(line + " ") && s.At(line) != "960 540";

        static void Tap(Session s, string line, float seconds = 20)
        {
            s.Until(() => Placed(s, line), seconds, line);
            s.Do("tap " + s.At(line));
        }

        /// <summary>A rule guide points at its target (a seat, a hand tile, the head, the tail, a meld); the player touches it.</summary>
        static void Guide(Session s)
        {
            s.Until(() => s.App.Guiding && Waiting(s), 20, "a rule guide");
            var title = s.App.GuideTitle;
            Tap(s, "button \"\" [Tutorial rule touch]");
            // Guides can follow one another without Guiding dropping, so a change of title also
            // counts as the end.
            s.Until(() => !s.App.Guiding || s.App.GuideTitle != title, 10, "the end of " + title);
        }

        /// <summary>A lesson waits for the real action: 9s:0 dragged up onto the table, the flower touched, or PONG / CHOW / HU.</summary>
        static void Lesson(Session s, string action)
        {
            s.Until(() => !s.App.Guiding && Waiting(s), 20, "the lesson " + action);
            if (action == "drag") Drag(s, "tile 9s:0", "960 560");
            else if (action == "flower") Tap(s, "button \"\" [Tutorial flower touch]");
            else s.Do("click " + action);
            // The flower lesson confirms with its own line.
            s.UntilScreen(action == "flower" ? "Betul, ini bunga milikmu." : "Bagus! Langkahmu berhasil.");
        }

        static void Drag(Session s, string line, string to)
        {
            s.Until(() => Placed(s, line), 20, line);
            s.Do($"drag {s.At(line)} {to}");
        }

        static string[] Hand(Session s) => s.Game.State["match"]["currentRound"]["ownHand"].Select(t => (string)t["id"]).ToArray();

        [Fact]
        public void GuidedTutorialTeachesSixteenRulesAndSevenLessonsThenStartsAPracticeGame()
        {
            // CHICKEN is chosen first so the practice game can be shown to keep it.
            using var s = Guided("click PENGATURAN", "click " + SelvoTec.Lang.BTN_MODE, "click CHICKEN", "click LANJUT");
            const string Rules = "guide guide guide guide guide guide";
            // Sixteen guides and seven lessons: 6+1+1+2+6 "guide" steps, with drag, PONG, drag,
            // CHOW, drag, flower and HU between them.
            foreach (var step in $"{Rules} drag guide PONG guide drag guide guide CHOW drag {Rules} flower HU".Split(' '))
                if (step == "guide") Guide(s); else Lesson(s, step);
            s.UntilScreen("COBA BERSAMA AI");
            Assert.Equal(7, s.App.TutorialStep);
            Assert.Equal("between-hands", (string)s.Game.State["match"]["phase"]);
            s.Do("click COBA BERSAMA AI");
            s.Until(() => s.Game.State?["preparation"] is JObject, 10, "a practice game");
            Assert.Equal("chicken", (string)s.Game.State["ruleMode"]); // the mode chosen before the tutorial
            Assert.False(s.App.TutorialActive || s.Game.TutorialMode);
            s.NoErrors();
        }

        [Fact]
        public void LessonsRefuseAWrongTileAndDisableOtherButtons()
        {
            using var s = Guided();
            for (int i = 0; i < 6; i++) Guide(s);
            s.Until(() => !s.App.Guiding && Waiting(s), 20, "the discard lesson");
            var hand = Hand(s);
            Drag(s, "tile 2m:0", "960 560");
            // Gives a wrongly accepted drop time to change the hand before the check.
            s.Do("wait 0.5");
            Assert.Equal(hand, Hand(s));
            Lesson(s, "drag");
            Guide(s);
            s.Until(() => !s.App.Guiding && Waiting(s), 20, "the PONG lesson");
            Assert.Matches("button \"LEWAT\" \\d+,\\d+ \\(disabled\\)", s.Screen);
            Assert.StartsWith("no button", s.Run("click LEWAT"));
            Lesson(s, "PONG");
            s.NoErrors();
        }

        [Fact]
        public void DealingTutorialRunsOnTapsAndDragsToItsFinalCounts()
        {
            using var s = new Session().AtTitle();
            s.Do("click LATIHAN MAIN", "click LATIHAN BAGI TILE");
            const string Stack = "button \"\" [Panel]";
            // count one wall's 18 stacks; roll 3 + 5 and count 8 seats round the table; the winds follow
            for (int c = 1; c <= 18; c++) { Tap(s, Stack); s.UntilScreen($"text \"{c}\""); }
            Tap(s, "button \"LEMPAR DADU\"");
            for (int c = 1; c <= 8; c++) Tap(s, $"button \"hitung {c}\"");
            // the second roll: count stacks from the left of TUNG's wall to the buntut
            Tap(s, "button \"LEMPAR DADU\"");
            s.UntilScreen("Hitung dari KIRI dinding TUNG.");
            // The number of stacks depends on the roll, so the loop runs for as long as the prompt
            // asks for one.
            for (int c = 1; s.Screen.Contains("Sentuh tumpuk ke-"); c++)
            {
                Tap(s, Stack);
                // The trailing space keeps "ke-1" from matching "ke-10" and later counts.
                s.Until(() => !s.Screen.Contains($"Sentuh tumpuk ke-{c} "), 5, "stack " + c + " counted");
            }
            s.UntilScreen("BUNTUT ditentukan.");
            s.Player.Frame(); // the wall: all but the moved stack, the head's 65 and the buntut's 6 round TUNG's left corner
            Assert.Equal(142, Object.FindObjectsByType<SelvoTec.TileMotion>(FindObjectsSortMode.None).Count(t => t.name.StartsWith("wall:")));
            // three rounds of four tiles from the head to each seat, then the five single picks
            string[] zones = { "TUNG / ANDA", "NAN / KANAN", "SHI / SEBERANG", "PEI / KIRI" };
            // Zones cycle with i % 4, so each seat gets three drops of four tiles, 12 tiles in
            // all.
            for (int i = 0; i < 12; i++) Deal(s, "text \"4 tile\"", zones[i % 4]);
            int[] picks = { 0, 0, 1, 2, 3 };
            // TUNG takes two single picks and each other seat takes one, so with the 12 from the
            // rounds the counts become 14, 13, 13 and 13.
            for (int i = 0; i < 5; i++) Deal(s, $"text \"{i + 1}\"", zones[picks[i]]);
            // each seat opens its flower and takes its replacement from the buntut
            string[] flowers = { "plum", "orchid", "bamboo", "spring" };
            for (int seat = 0; seat < 4; seat++)
            {
                Tap(s, $"button \"{flowers[seat]}\"");
                Deal(s, "text \"?\"", zones[seat]);
            }
            s.UntilScreen("Pembagian selesai! TUNG:14, NAN:13, SHI:13, PEI:13 tile.", 20);
            s.Do("click KELUAR");
            Assert.False(s.App.DealingActive);
            Assert.Contains("button \"MULAI BERMAIN\"", s.Screen);
            s.NoErrors();
        }

        /// <summary>Drags the tiles the screen shows at that line onto the seat zone so labelled.</summary>
        static void Deal(Session s, string line, string zone)
        {
            s.UntilScreen($"text \"{zone}\"", 20);
            Drag(s, line, s.At($"text \"{zone}\""));
            // The line vanishing shows that the drop was accepted.
            s.Until(() => !s.Screen.Contains(line + " "), 5, "the drop on " + zone);
        }
    }
}
