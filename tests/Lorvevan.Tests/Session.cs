using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SelvoTec;
using UnityEngine;
using UnityPlayer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lorvevan.Tests
{
    /// <summary>One run of the game in the player, in process, with its own data folder; the server points at a closed local port.</summary>
    public sealed class Session : IDisposable
    {
        public readonly Player Player;
        public readonly string Data;
        public readonly List<string> Log = new List<string>();

        public Session(string data = null, JObject prefs = null)
        {
            Data = data ?? NewFolder();
            var file = Path.Combine(Data, "PlayerPrefs.json");
            // An existing prefs file is kept; a new one points at a closed local port so nothing
            // reaches a network.
            var values = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject { ["lorvevan-server"] = "http://127.0.0.1:9" };
            // The given prefs override the saved values key by key.
            values.Merge(prefs ?? new JObject());
            File.WriteAllText(file, values.ToString());
            // Subscribing before the player is made also catches start-up messages.
            Host.Logged += Record;
            Player = new Player(Data);
            LorvevanRuleConfig.Reload();
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "lorvevan-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        void Record(LogType type, string message) { lock (Log) Log.Add(type + ": " + message); }

        public LorvevanApp App => Player.App;
        public GameService Game => App.GetComponent<GameService>();
        public string Screen => Player.Screen();
        public string Run(string command) => Player.Run(command);

        /// <summary>Runs the commands in turn; a click that finds no button fails the test.</summary>
        public void Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                var answer = Run(command);
                // An empty answer means the command succeeded; anything else fails the test and
                // shows the screen.
                Assert.True(answer == "", command + ": " + answer + "\n" + Screen);
                // One frame after each command, so the next one sees its effect.
                Player.Frame();
            }
        }

        /// <summary>Runs frames until the condition holds.</summary>
        public void Until(Func<bool> done, float seconds = 10, string what = "condition")
        {
            // The timeout is measured on Host.Elapsed, the clock the frames advance.
            var until = Host.Elapsed + seconds;
            while (!done())
            {
                Assert.True(Host.Elapsed < until, "timed out waiting for " + what + "\n" + Screen);
                Player.Frame();
            }
        }
        public void UntilScreen(string text, float seconds = 10) => Until(() => Screen.Contains(text), seconds, text);

        /// <summary>The intro skipped with the key a person would press.</summary>
        public Session AtTitle()
        {
            Do("key Escape");
            Until(() => !App.IntroActive, 5, "the title menu");
            return this;
        }

        /// <summary>"X Y" of the nth line on screen that starts so, for tap.</summary>
        public string At(string line, int nth = 0) => Find(Screen, line, nth);
        public static string Find(string screen, string line, int nth = 0)
        {
            var found = screen.Split('\n').Where(l => l.StartsWith(line)).ElementAtOrDefault(nth);
            Assert.True(found != null, "not on screen: " + line + "\n" + screen);
            // The last "x,y" token on the line; "tile 1m:0 … 320,900" gives "320 900", and the
            // negative sign is kept.
            var xy = found.Substring(line.Length).Split(' ').Last(t => System.Text.RegularExpressions.Regex.IsMatch(t, @"^-?\d+,-?\d+$")).Split(',');
            return xy[0] + " " + xy[1];
        }

        /// <summary>The buttons on screen with these labels, to tap in one frame, as a quick hand does while the game still waits on an answer.</summary>
        public static UnityEngine.UI.Button[] Buttons(params string[] labels) =>
            UnityEngine.Object.FindObjectsByType<UnityEngine.UI.Button>(FindObjectsSortMode.None).Where(b => labels.Contains(b.GetComponentInChildren<UnityEngine.UI.Text>()?.text)).ToArray();

        /// <summary>Nothing the game ran threw.</summary>
        public void NoErrors()
        {
            // Same lock as Record, which may append while this reads.
            lock (Log) Assert.DoesNotContain(Log, l => l.StartsWith("Exception") || l.StartsWith("Error"));
        }

        public JObject SavedPrefs()
        {
            // Flushes PlayerPrefs first so the file holds current values.
            PlayerPrefs.Save();
            return JObject.Parse(File.ReadAllText(Path.Combine(Data, "PlayerPrefs.json")));
        }

        public void Dispose()
        {
            Host.Logged -= Record;
            // Resets the shared host so the next session starts fresh.
            Host.Reset();
        }

        /// <summary>The player as its own process, as the README starts it, with the server set in its PlayerPrefs.</summary>
        public static Process StartPlayer(string data, string server, IDictionary<string, string> environment, string[] args)
        {
            var prefs = Path.Combine(data, "PlayerPrefs.json");
            // Only a new folder gets prefs here, so a reused folder keeps its own.
            if (!File.Exists(prefs)) File.WriteAllText(prefs, new JObject { ["lorvevan-server"] = server ?? "http://127.0.0.1:9" }.ToString());
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardInput = true, UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "LorvevanPlayer.dll"));
            start.ArgumentList.Add("--data"); start.ArgumentList.Add(data);
            foreach (var arg in args ?? new string[0]) start.ArgumentList.Add(arg);
            foreach (var pair in environment ?? new Dictionary<string, string>()) start.Environment[pair.Key] = pair.Value;
            return Process.Start(start);
        }

        /// <summary>Runs the player to its end with these commands; answers what it printed.</summary>
        public static string RunPlayer(string data, IDictionary<string, string> environment, int seconds, string[] args, params string[] commands)
        {
            using var process = StartPlayer(data, null, environment, args);
            // Reading starts before any input is written, so a full output pipe cannot stall the
            // child.
            var output = process.StandardOutput.ReadToEndAsync();
            foreach (var command in commands) process.StandardInput.WriteLine(command);
            // With no commands, closing the input lets the player see its end and quit.
            if (commands.Length == 0) process.StandardInput.Close();
            // On timeout the whole process tree is killed so nothing outlives the test.
            if (!process.WaitForExit(seconds * 1000)) { process.Kill(true); Assert.Fail("the player did not quit: " + output.Result); }
            return output.Result;
        }
    }

    /// <summary>A second player, as its own process, driven through its standard input.</summary>
    public sealed class RemotePlayer : IDisposable
    {
        readonly Process process;
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public RemotePlayer(string server)
        {
            process = Session.StartPlayer(Session.NewFolder(), server, null, null);
            // A background thread, so a player that never closes its output does not keep the
            // tests alive.
            new Thread(() => { string line; while ((line = process.StandardOutput.ReadLine()) != null) lines.Add(line); }) { IsBackground = true }.Start();
        }

        /// <summary>Runs a command, then answers what it printed followed by the screen.</summary>
        public string Do(string command)
        {
            process.StandardInput.WriteLine(command);
            return Screen();
        }
        public string Screen()
        {
            process.StandardInput.WriteLine("screen");
            var text = new StringBuilder();
            // The screen ends at an empty line; each line is waited on for at most 30 s.
            for (string line; lines.TryTake(out line, 30000) && line != "";) text.AppendLine(line);
            return text.ToString();
        }
        public string Until(string text, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            // Polls every 0.3 s of player time until the text shows or the wall clock runs out.
            for (var screen = Screen(); ; screen = Do("wait 0.3"))
            {
                if (screen.Contains(text)) return screen;
                Assert.True(DateTime.UtcNow < until, "the other player never saw " + text + "\n" + screen);
            }
        }

        public void Dispose()
        {
            process.StandardInput.WriteLine("quit");
            // Quit is asked first; after ten seconds the process is killed.
            if (!process.WaitForExit(10000)) process.Kill(true);
            process.Dispose();
        }
    }
}
