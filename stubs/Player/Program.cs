// The player's console: starts the game (its command line passes through to the game) and reads commands
// from standard input while the frames run. Option: --data DIR, where the game keeps its saved data.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

namespace UnityPlayer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int at = Array.IndexOf(args, "--data");
            string data = at >= 0 && at + 1 < args.Length ? args[at + 1]
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelvoTec", "Lorvevan");
            Host.Logged += (type, message) => Console.Out.WriteLine((type == LogType.Log ? "" : type.ToString().ToUpperInvariant() + ": ") + message);
            var commands = new BlockingCollection<string>();
            new Thread(() => { string line; while ((line = Console.In.ReadLine()) != null) commands.Add(line); }) { IsBackground = true }.Start();
            var player = new Player(data);
            while (!Host.QuitRequested)
            {
                if (commands.TryTake(out var command)) Console.Out.Write(player.Run(command));
                player.Frame();
                Console.Out.Flush();
            }
            return 0;
        }
    }
}
