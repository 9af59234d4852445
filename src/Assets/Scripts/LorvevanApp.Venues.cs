/*
 * Shows toast messages and runs the venue search, which posts a JSON query to the server's
 * /api/venues and rebuilds the venue dialog's rows from the answer. venueBusy lets only one search
 * run at a time. The venueRequest value captured at the start must still match when the answer
 * arrives, or the answer is dropped.
 */
using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace SelvoTec
{
    public partial class LorvevanApp : MonoBehaviour
    {
        void Toast(string message)
        {
            if (!toast) return;
            toast.text = message; toastUntil = Time.unscaledTime + 8;
        }

        /// <summary>Asks the server for Mahjong venues near a city or a location and lists them in the venue dialog.</summary>
        IEnumerator FetchVenues(JObject query)
        {
            if (venueBusy) yield break;
            venueBusy = true;
            int request = venueRequest;
            if (venueStatus) venueStatus.text = "Mencari tempat...";
            using (var r = new UnityWebRequest(game.BaseUrl + "/api/venues", "POST"))
            {
                r.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(query.ToString()));
                r.downloadHandler = new DownloadHandlerBuffer();
                r.SetRequestHeader("Content-Type", "application/json");
                r.timeout = 10;
                yield return r.SendWebRequest();
                // The dialog was closed or reopened meanwhile: this answer belongs to nobody.
                if (request != venueRequest) yield break;
                venueBusy = false;
                if (!venueResults || !venueStatus) yield break;
                foreach (Transform child in venueResults) Destroy(child.gameObject);
                JArray venues = null;
                // A body that isn't a JSON object, or has no venues array, leaves venues null. The
                // old rows are already destroyed by then, so only the error message shows.
                try { venues = JObject.Parse(r.downloadHandler.text)["venues"] as JArray; } catch { }
                if (r.responseCode != 200 || venues == null) { venueStatus.text = "Tempat belum dapat dimuat. Coba lagi nanti."; yield break; }
                venueStatus.text = venues.Count == 0 ? "Belum ada tempat untuk pencarian ini." : venues.Count + " tempat ditemukan.";
                // At most five rows are drawn, 56 units apart from y 112 down to -112, while the
                // status still counts every venue: 8 found gives "8 tempat ditemukan." with 5 rows
                // shown.
                for (int i = 0; i < Math.Min(5, venues.Count); i++)
                {
                    var v = venues[i];
                    var row = Box(venueResults, 0, 112 - i * 56, 810, 50, new Color(.08f, .04f, .16f, .85f));
                    Label(row.transform, (string)v["name"] + " · " + (string)v["city"], -130, 0, 520, 44, 19, white, TextAnchor.MiddleLeft, true);
                    // A missing distanceKm shows as 0, and 0.# keeps one decimal: 2.46 becomes 2.5
                    // and 3.0 becomes 3.
                    Label(row.transform, string.Format("{0:0.#} km · {1}", (double?)v["distanceKm"] ?? 0, (string)v["price"]), 270, 0, 250, 44, 17, gold, TextAnchor.MiddleRight);
                }
            }
        }
    }
}
