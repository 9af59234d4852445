// Stand-in for Unity's Time, Debug, Application, Screen, Display, Input and PlayerPrefs: written from the
// game's callers. The clock is real; the screen is 1920×1080; input is set by the player; PlayerPrefs are a
// JSON file in persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17 }
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }
    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32, S = 115, W = 119, KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, F11 = 292, RightAlt = 307, LeftAlt = 308,
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)Host.clock.Elapsed.TotalSeconds;
        internal static void Advance(float elapsed)
        {
            frameCount++;
            unscaledDeltaTime = elapsed;
            deltaTime = Math.Min(elapsed, 1f / 3f) * timeScale;
            unscaledTime += elapsed;
            time += deltaTime;
        }
        internal static void Reset() { time = unscaledTime = deltaTime = unscaledDeltaTime = 0; timeScale = 1; }
    }

    public static class Debug
    {
        public static void Log(object message) => Host.Log(LogType.Log, message?.ToString());
        public static void LogWarning(object message) => Host.Log(LogType.Warning, message?.ToString());
        public static void LogError(object message) => Host.Log(LogType.Error, message?.ToString());
        public static void LogException(Exception e) => Host.Log(LogType.Exception, e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
    }

    public static class Application
    {
        /// <summary>
        /// Always the Windows player and never mobile here, whereas Unity reports the platform
        /// actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static bool isMobilePlatform => false;
        public static string version { get; internal set; } = "1.0";
        public static string persistentDataPath { get; internal set; } = ".";
        public static string dataPath { get; internal set; } = ".";
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>There is no browser here: the address is logged.</summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
        /// <summary>
        /// Here Quit only saves prefs and raises Host.QuitRequested; unlike Unity's, it does not
        /// end the program by itself.
        /// </summary>
        public static void Quit() { PlayerPrefs.Save(); Host.QuitRequested = true; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// The safe area is always the whole screen here, unlike Unity on devices with notches or
        /// cut-outs.
        /// </summary>
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; }
        internal static void Reset() => SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        /// <summary>
        /// Fixed whatever SetResolution does, where Unity reports the monitor's native size.
        /// </summary>
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    /// <summary>Keys and the mouse, as the player sets them; a press or release lasts one frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), queued = new HashSet<KeyCode>();
        static bool mouseHeld, mouseDown, mouseUp, queuedPress, queuedRelease;
        static Vector3 queuedPosition;
        public static Vector3 mousePosition { get; private set; }
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// Only button 0 is modelled; buttons 1 and 2, which Unity reads, always give false.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;

        /// <summary>The player's part: what the next frame sees.</summary>
        public static void PressKey(KeyCode key) => queued.Add(key);
        public static void MoveMouse(Vector2 position) => queuedPosition = position;
        public static void PressMouse() => queuedPress = true;
        public static void ReleaseMouse() => queuedRelease = true;

        internal static void BeginFrame()
        {
            mousePosition = queuedPosition;
            mouseDown = queuedPress && !mouseHeld;
            mouseUp = queuedRelease && (mouseHeld || mouseDown);
            mouseHeld = (mouseHeld || queuedPress) && !queuedRelease;
            queuedPress = queuedRelease = false;
            foreach (var key in queued) { down.Add(key); held.Add(key); }
            queued.Clear();
        }
        internal static void EndFrame() { held.ExceptWith(down); down.Clear(); mouseDown = mouseUp = false; }
        internal static void Reset() { held.Clear(); down.Clear(); queued.Clear(); mouseHeld = mouseDown = mouseUp = queuedPress = queuedRelease = false; }
    }

    public static class PlayerPrefs
    {
        static JObject values = new JObject();
        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        internal static void Load()
        {
            try { values = System.IO.File.Exists(File) ? JObject.Parse(System.IO.File.ReadAllText(File)) : new JObject(); }
            catch (Exception) { values = new JObject(); }
        }
        public static string GetString(string key, string fallback = "") => values[key]?.Type == JTokenType.String ? (string)values[key] : fallback;
        public static int GetInt(string key, int fallback = 0) => values[key]?.Type == JTokenType.Integer ? (int)values[key] : fallback;
        public static float GetFloat(string key, float fallback = 0) => values[key]?.Type == JTokenType.Float ? (float)values[key] : fallback;
        public static void SetString(string key, string value) { lock (values) values[key] = value; }
        public static void SetInt(string key, int value) { lock (values) values[key] = value; }
        public static void SetFloat(string key, float value) { lock (values) values[key] = (double)value; }
        public static void DeleteKey(string key) { lock (values) values.Remove(key); }
        public static void Save() { lock (values) System.IO.File.WriteAllText(File, values.ToString()); }
    }
}
