/*
 * These tests drive the game the way a player would, through a Session that each test disposes.
 * Input commands such as "key", "click", "drag" and "tap" go to the player, and the tests check
 * the screen text, the saved prefs and static state like Lang.Current and Screen. The persistence
 * tests create one data folder with Session.NewFolder and open two sessions on it in turn, so the
 * second session must read back what the first one saved. The photo and capture tests instead run
 * the player once with Session.RunPlayer and then inspect the files it left in that folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelvoTec;
using UnityEngine;
using Xunit;

namespace Lorvevan.Tests
{
    /// <summary>The title menu and the options, driven through the player as a person would.</summary>
    public class AppTests
    {
        [Fact]
        public void IntroShowsStudioThenCastThenTitleMenu()
        {
            using var s = new Session();
            // The intro must pass through these three screens in this order before the title menu,
            // and the skip hint must be gone once the menu shows.
            s.UntilScreen("MEMPERSEMBAHKAN");
            s.UntilScreen("Satu meja. Tiga rival.");
            s.UntilScreen("\"MULAI BERMAIN\"");
            Assert.DoesNotContain("LEWATI INTRO", s.Screen);
            s.NoErrors();
        }

        [Fact]
        public void KeysAndButtonsMoveTheMenuAndEnterOpensIt()
        {
            using var s = new Session().AtTitle();
            // The menu description text shows which item is selected. Here it goes from battle,
            // down one to online, down two to settings, and up one to training, so training sits
            // just above settings.
            Assert.Contains(Lang.MENU_DESC_BATTLE, s.Screen);
            s.Do("key DownArrow");
            Assert.Contains(Lang.MENU_DESC_ONLINE, s.Screen);
            s.Do("click BAWAH", "click BAWAH");
            Assert.Contains(Lang.MENU_DESC_SETTINGS, s.Screen);
            s.Do("click ATAS");
            Assert.Contains(Lang.MENU_DESC_TRAINING, s.Screen);
            // From training, S moves down to settings and Return opens it, which shows the
            // language panel.
            s.Do("key S", "key Return");
            Assert.Contains("\"BAHASA · LANGUAGE\"", s.Screen);
            s.Do("key Escape");
            Assert.DoesNotContain("BAHASA", s.Screen);
            s.NoErrors();
        }

        [Fact]
        public void LanguageSwitchRedrawsInTheChosenLanguageAndPersists()
        {
            var data = Session.NewFolder();
            using (var s = new Session(data).AtTitle())
            {
                s.Do("click PENGATURAN", "click ENGLISH");
                Assert.Contains("\"PLAYER PROFILE\"", s.Screen);
                s.Do("click X");
                Assert.Contains("button \"START GAME\"", s.Screen);
                s.Do("click SETTINGS");
                // The language switches to Chinese and then back to English, so the last choice
                // saved is "en", and that is what the second session must load.
                s.Do("click 中文");
                Assert.Equal("zh", Lang.Current);
                s.Do("click ENGLISH");
            }
            using (var s = new Session(data).AtTitle())
            {
                Assert.Equal("en", Lang.Current);
                Assert.Contains("button \"SETTINGS\"", s.Screen);
            }
        }

        [Fact]
        public void ProfilePanelOffersSignInAndAnOfflineAvatar()
        {
            using var s = new Session().AtTitle();
            s.Do("click PENGATURAN", "click PROFIL PEMAIN");
            Assert.Contains("LANJUT DENGAN GOOGLE", s.Screen);
            s.Do("click DP LATIHAN", "click YUNG");
            // The avatar choice must show up both on the live ProfileService and in the saved
            // prefs.
            Assert.Equal("YUNG", s.App.GetComponent<ProfileService>().Avatar);
            Assert.Equal("YUNG", (string)s.SavedPrefs()["lorvevan-profile-avatar"]);
            s.NoErrors();
        }

        [Fact]
        public void AudioSettingsChangeAndPersist()
        {
            var data = Session.NewFolder();
            using (var s = new Session(data).AtTitle())
            {
                s.Do("click PENGATURAN", "click " + Lang.BTN_AUDIO);
                // At returns the slider handle's position as "x y". The drag keeps y and moves the
                // handle 280 units to the left, which must leave the music volume at 0.25.
                var handle = s.At("slider ").Split(' ');
                s.Do($"drag {handle[0]} {handle[1]} {float.Parse(handle[0]) - 280} {handle[1]}");
                // Clicking a toggle's current label flips it, so SFX_ON turns into SFX_OFF on
                // screen, and mute and voice are saved as 1 and 0.
                s.Do("click " + Lang.AUDIO_MUTE, "click " + Lang.SFX_ON, "click " + Lang.VOICE_ON);
                Assert.Contains(Lang.SFX_OFF, s.Screen);
                var prefs = s.SavedPrefs();
                Assert.Equal(.25f, (float)prefs["lorvevan-music-volume"], 2);
                Assert.Equal(1, (int)prefs["lorvevan-music-muted"]);
                Assert.Equal(0, (int)prefs["lorvevan-voice"]);
            }
            using (var s = new Session(data).AtTitle())
            {
                s.Do("click PENGATURAN", "click " + Lang.BTN_AUDIO);
                Assert.Contains("slider 0.25", s.Screen);
                Assert.Contains(Lang.AUDIO_UNMUTE, s.Screen);
                Assert.Contains(Lang.VOICE_OFF, s.Screen);
            }
        }

        [Fact]
        public void DisplayToggleSwitchesWindowAndFullScreen()
        {
            using var s = new Session().AtTitle();
            s.Do("click PENGATURAN", "click " + Lang.BTN_DISPLAY);
            Assert.Equal((1600, 900, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
            // A LANJUT button at x 800 sits at the horizontal middle of the 1600-wide window.
            Assert.Contains("button \"LANJUT\" 800,", s.Screen);
            s.Do("key F11");
            // F11 switches from the 1600×900 window to a 1920×1080 full-screen window.
            Assert.Equal((1920, 1080, FullScreenMode.FullScreenWindow), (Screen.width, Screen.height, Screen.fullScreenMode));
            s.NoErrors();
        }

        [Fact]
        public void MatchOptionsSetModeMinimumAndTempo()
        {
            using var s = new Session().AtTitle();
            // The hard tempo is stored as difficulty "expert", and the minimum of 5 goes to prefs
            // rather than to Game.
            s.Do("click PENGATURAN", "click " + Lang.BTN_MODE, "click JOKER", "click 5", "click " + Lang.TEMPO_HARD, "click LANJUT");
            Assert.Equal(("joker", "expert"), (s.Game.RuleMode, s.Game.Difficulty));
            Assert.Equal(5, (int)s.SavedPrefs()["lorvevan-min-fan"]);
            s.NoErrors();
        }

        [Fact]
        public void RuleSettingsToggleChangePointsAndReset()
        {
            using var s = new Session().AtTitle();
            s.Do("click PENGATURAN", "click " + Lang.BTN_MODE, "click " + Lang.Get("RULE_TITLE"));
            // This taps the first ✔ button, which turns chicken off, and the second "+" (index 1),
            // which raises ping to 2 points. Only these two changed rules end up in the saved
            // JSON.
            s.Do("tap " + s.At("button \"✔\""), "tap " + s.At("button \"+\"", 1));
            Assert.Equal("{\"chicken\":{\"enabled\":false},\"ping\":{\"points\":2}}", (string)s.SavedPrefs()["lorvevan-custom-rules"]);
            Assert.Contains("button \"✘\"", s.Screen);
            s.Do("click RESET DEFAULT");
            Assert.True(LorvevanRuleConfig.IsDefault());
            // A reset removes the custom-rules key entirely rather than saving an empty object.
            Assert.Null(s.SavedPrefs()["lorvevan-custom-rules"]);
            s.NoErrors();
        }

        [Fact]
        public void CameraAdjustsAndResets()
        {
            using var s = new Session().AtTitle();
            s.Do("click PENGATURAN", "click ↑ " + Lang.Get("CAM_UP"), "click ▲ " + Lang.Get("CAM_TILT_UP"));
            // Camera up adds 0.5 to the height, taking y from 6.2 to 6.7, while tilt up saves a
            // tilt of 3.
            Assert.Equal(6.7f, Camera.main.transform.position.y, 3);
            var prefs = s.SavedPrefs();
            Assert.Equal((.5f, 3f), ((float)prefs["lorvevan-cam-h"], (float)prefs["lorvevan-cam-t"]));
            s.Do("click ↻ " + Lang.Get("CAM_RESET"));
            Assert.Equal(6.2f, Camera.main.transform.position.y, 3);
            Assert.Equal(0f, (float)s.SavedPrefs()["lorvevan-cam-h"]);
        }

        [Fact]
        public void PhotoAvatarComesFromTheFileDialog()
        {
            var data = Session.NewFolder();
            var photo = Path.Combine(data, "photo.png");
            // This builds a 300×200 picture in solid red so that the saved avatar's colours can be
            // checked.
            var picture = new Texture2D(300, 200);
            for (int y = 0; y < 200; y++) for (int x = 0; x < 300; x++) picture.SetPixel(x, y, new Color(1, 0, 0));
            File.WriteAllBytes(photo, picture.EncodeToPNG());
            Session.RunPlayer(data, new Dictionary<string, string> { ["LORVEVAN_PHOTO"] = photo }, 60, null,
                "key Escape", "click PENGATURAN", "click PROFIL PEMAIN", "click DP LATIHAN", "click PILIH FOTO", "quit");
            var avatar = new Texture2D(2, 2);
            Assert.True(avatar.LoadImage(File.ReadAllBytes(Path.Combine(data, "profile.png"))));
            // The photo is stored as 128×128, opaque red at the centre (64,64) and transparent at
            // the corner (0,0).
            Assert.Equal((128, 128), (avatar.width, avatar.height));
            Assert.Equal(1f, avatar.GetPixel(64, 64).r, 2);
            Assert.Equal(0f, avatar.GetPixel(0, 0).a, 2);
            Assert.Contains("\"CUSTOM\"", File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));
        }

        [Fact]
        public void CaptureWritesItsPictureAndQuits()
        {
            var data = Session.NewFolder();
            // With -lorvevanCapture, the player prints the path of the picture it saved. The
            // picture must match the 1600×900 window size.
            var output = Session.RunPlayer(data, null, 60, new[] { "-lorvevanCapture" });
            Assert.Contains("LORVEVAN_CAPTURE_SAVED " + Path.Combine(data, "SelvoTec-preview.png"), output);
            var shot = new Texture2D(2, 2);
            Assert.True(shot.LoadImage(File.ReadAllBytes(Path.Combine(data, "SelvoTec-preview.png"))));
            Assert.Equal((1600, 900), (shot.width, shot.height));
        }
    }
}
