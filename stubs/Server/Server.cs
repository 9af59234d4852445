// A stand-in for the LORVEVAN server, written from the game's callers (GameService, ProfileService,
// AutoUpdater, Support, the rating, chat and venue dialogs). This file: the HTTP side, /api/version
// and /api/venues. Rooms and net.php are in Rooms.cs, accounts in Accounts.cs. All state is in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LorvevanServer
{
    /// <summary>An answer other than 200: its status and {error}.</summary>
    public class HttpError : Exception
    {
        public int Status;
        public HttpError(int status, string message) : base(message) { Status = status; }
    }

    /// <summary>The stand-in server: Start(port) listens on 127.0.0.1 (port 0: a free one) and returns the port.</summary>
    public partial class Server
    {
        /// <summary>What /api/version reports; by default the game's own version (Lorvevan.dll).</summary>
        public string Version { get; set; } = GameVersion();
        /// <summary>The rules engine script; by default Resources/mcr-engine.txt beside this program, else the repo's.</summary>
        public string EnginePath { get; set; }
        public int Port { get; private set; }
        public string Url => "http://127.0.0.1:" + Port;

        readonly object gate = new object();
        HttpListener listener;
        JArray venues;

        public static string GameVersion()
        {
            var info = typeof(SelvoTec.GameService).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            return (info?.InformationalVersion ?? "1.0.0").Split('+')[0];
        }

        public int Start(int port = 8080)
        {
            LoadEngine();
            venues = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "venues.json")));
            for (int attempt = 0; ; attempt++)
            {
                int p = port != 0 ? port : FreePort();
                var l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try { l.Start(); }
                catch (HttpListenerException) when (port == 0 && attempt < 5) { l.Close(); continue; }
                listener = l; Port = p;
                break;
            }
            Task.Run(Loop);
            return Port;
        }

        public void Stop()
        {
            try { listener?.Stop(); listener?.Close(); } catch (ObjectDisposedException) { }
        }

        static int FreePort()
        {
            var t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int p = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            return p;
        }

        async Task Loop()
        {
            var l = listener;
            while (l.IsListening)
            {
                HttpListenerContext c;
                try { c = await l.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(c));
            }
        }

        void Handle(HttpListenerContext c)
        {
            int status = 200; JObject answer;
            try
            {
                string token = c.Request.Headers["X-Lorvevan-Session"];
                if (string.IsNullOrEmpty(token)) token = c.Request.Headers["X-Player-Token"];
                answer = Route(c.Request.HttpMethod, c.Request.Url.AbsolutePath.TrimEnd('/'), ReadBody(c.Request), token);
            }
            catch (HttpError e) { status = e.Status; answer = new JObject { ["error"] = e.Message }; }
            catch (Exception e) { status = 500; answer = new JObject { ["error"] = "Server: " + e.Message }; }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                c.Response.StatusCode = status;
                c.Response.ContentType = "application/json; charset=utf-8";
                c.Response.ContentLength64 = bytes.Length;
                c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                c.Response.Close();
            }
            catch (Exception) { } // the caller went away
        }

        static JObject ReadBody(HttpListenerRequest r)
        {
            if (!r.HasEntityBody) return new JObject();
            using var reader = new StreamReader(r.InputStream, Encoding.UTF8);
            string text = reader.ReadToEnd();
            if (string.IsNullOrWhiteSpace(text)) return new JObject();
            try { return JObject.Parse(text); }
            catch (JsonException) { throw new HttpError(400, "Permintaan tidak valid."); }
        }

        // The game appends these paths to its server address, so any prefix before them is accepted.
        JObject Route(string method, string path, JObject q, string token)
        {
            bool post = method == "POST";
            if (post && path.EndsWith("/api/game")) return Game(q, token);
            if (!post && path.EndsWith("/api/rooms")) return PublicRooms();
            if (post && path.EndsWith("/api/account")) return AccountRequest(q, token);
            if (!post && path.EndsWith("/api/version")) return VersionInfo();
            if (post && path.EndsWith("/net.php")) return Net(q, token);
            if (post && path.EndsWith("/api/venues")) return Venues(q);
            throw new HttpError(404, "Alamat tidak dikenal: " + method + " " + path);
        }

        JObject VersionInfo() => new JObject
        {
            ["version"] = Version,
            ["windows"] = "https://lorvevan.example/download/Lorvevan-" + Version + "-Setup.exe",
            ["android"] = "https://lorvevan.example/download/Lorvevan-" + Version + ".apk",
        };

        // Venues in a city (any case; distance 0), or within 50 km of {lat, lng} / {latitude, longitude}, nearest first.
        JObject Venues(JObject q)
        {
            var loc = q["coords"] as JObject ?? q;
            double? lat = Number(loc["lat"] ?? loc["latitude"]), lng = Number(loc["lng"] ?? loc["longitude"]);
            string city = ((string)q["city"] ?? "").Trim();
            IEnumerable<JObject> found;
            if (lat != null && lng != null)
            {
                if (Math.Abs(lat.Value) > 90 || Math.Abs(lng.Value) > 180) throw new HttpError(400, "Lokasi tidak valid.");
                found = venues.Select(v => Venue(v, Km(lat.Value, lng.Value, (double)v["lat"], (double)v["lng"])))
                    .Where(v => (double)v["distanceKm"] <= 50).OrderBy(v => (double)v["distanceKm"]);
            }
            else if (city.Length > 0)
                found = venues.Where(v => string.Equals((string)v["city"], city, StringComparison.OrdinalIgnoreCase)).Select(v => Venue(v, 0));
            else found = new JObject[0];
            return new JObject { ["venues"] = new JArray(found) };
        }

        static JObject Venue(JToken v, double km) => new JObject
        {
            ["name"] = v["name"], ["city"] = v["city"], ["distanceKm"] = Math.Round(km, 1), ["price"] = v["price"],
        };

        static double? Number(JToken t) => t?.Type is JTokenType.Float or JTokenType.Integer ? (double)t : null;

        // Haversine distance in km.
        static double Km(double lat1, double lng1, double lat2, double lng2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLng = (lng2 - lng1) * r;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 2 * 6371 * Math.Asin(Math.Sqrt(a));
        }
    }
}
