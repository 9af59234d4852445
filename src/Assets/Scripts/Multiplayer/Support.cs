/*
 * Posts JSON to the game server's /net.php with the session token in a header and blocks until the
 * answer comes. The GameService that supplies the URL and token is looked up on first use and kept
 * once found. Any failure, from no GameService to a timeout, gives a Result with Ok false.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SelvoTec
{
    /// <summary>Chat, moderation and other table services on the game server's net.php.</summary>
    public static class Support
    {
        public class Result
        {
            public bool Ok;
            public JObject Data;
        }

        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(12) };
        private static GameService game;

        /// <summary>Sends one request and waits for its answer; call it off the main thread.</summary>
        public static Result Request(JObject query)
        {
            try
            {
                if (!game) { game = UnityEngine.Object.FindAnyObjectByType<GameService>(); }
                if (!game) { return new Result(); }
                var request = new HttpRequestMessage(HttpMethod.Post, game.BaseUrl + "/net.php")
                {
                    Content = new StringContent(query.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json"),
                };
                request.Headers.Add("X-Lorvevan-Session", game.Token);
                using (var response = client.Send(request))
                {
                    var text = response.Content.ReadAsStringAsync().Result;
                    // A failed status still parses the body into Data, so a caller can read the
                    // server's error there while Ok stays false.
                    if (!response.IsSuccessStatusCode) { return new Result { Data = TryParse(text) }; }
                    var data = TryParse(text);
                    // Ok needs both a success status and a JSON object body; a 200 carrying other
                    // text gives Ok false and Data null.
                    return new Result { Ok = data != null, Data = data };
                }
            }
            catch (Exception) { return new Result(); }
        }

        private static JObject TryParse(string text)
        {
            try { return JObject.Parse(text); }
            catch (Exception) { return null; }
        }
    }
}
