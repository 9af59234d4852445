// A stand-in for the LORVEVAN server, written from the game's callers. This file: the command line.
//   dotnet run --project stubs/Server -- [--port N (8080; 0 = a free one)] [--version V] [--engine PATH]
using System;
using System.Threading;

namespace LorvevanServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var server = new Server();
            int port = 8080;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port" when int.TryParse(value, out port): i++; break;
                    case "--version" when value != null: server.Version = value; i++; break;
                    case "--engine" when value != null: server.EnginePath = value; i++; break;
                    default:
                        Console.Error.WriteLine("usage: LorvevanServer [--port N] [--version V] [--engine PATH]");
                        return 2;
                }
            }
            server.Start(port);
            Console.WriteLine("LORVEVAN stand-in server on " + server.Url + " (version " + server.Version + "); Ctrl+C stops it.");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
