/*
 * Keeps a table of scoring rules for hands, each with a default point value, and serves a single
 * cached, editable copy of it. Get builds the cache on first use from the defaults and then
 * applies any overrides saved as JSON in PlayerPrefs; Save writes back only the rules that differ
 * from their defaults. Reload and Reset clear the cache, so the next read rebuilds it. The same
 * file also has two small UI pieces: a bobbing motion and a triangle graphic.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SelvoTec
{
    public class IntroFloat : MonoBehaviour
    {
        /// <summary>
        /// Phase shift in radians, so several instances can bob out of step with each other.
        /// </summary>
        public float Offset;
        private Vector3 home;
        /// <summary>
        /// The start position is captured once and each frame's position is rebuilt from it, so any
        /// other code that moves this transform is overwritten.
        /// </summary>
        private void Start() { home = transform.localPosition; }
        /// <summary>
        /// Uses unscaledTime, so it keeps moving when Time.timeScale is 0. It moves 5 units up and
        /// down, with a period of 2π/1.5, about 4.19 seconds.
        /// </summary>
        private void Update() { transform.localPosition = home + Vector3.up * Mathf.Sin(Time.unscaledTime * 1.5f + Offset) * 5f; }
    }

    public class LorvevanPointerArrow : Graphic
    {
        /// <summary>
        /// Fills the rect with one triangle: top-left, top-right and bottom-centre, so it points
        /// downward, tinted by the Graphic's color.
        /// </summary>
        protected override void OnPopulateMesh(UnityEngine.UI.VertexHelper vh)
        {
            vh.Clear();
            var rect = rectTransform.rect;
            vh.AddVert(new Vector3(rect.xMin, rect.yMax), color, Vector2.zero);
            vh.AddVert(new Vector3(rect.xMax, rect.yMax), color, Vector2.zero);
            vh.AddVert(new Vector3(rect.center.x, rect.yMin), color, Vector2.zero);
            vh.AddTriangle(0, 1, 2);
        }
    }

    public class RuleEntry { public int points; public bool enabled = true; public RuleEntry(bool enabled, int points) { this.enabled = enabled; this.points = points; } }

    public static class LorvevanRuleConfig
    {
        /// <summary>
        /// Sample tile lists keyed by rule key. Several keys in AllRules, such as "heaven", have no
        /// entry here, so a lookup for one of them must allow for a missing key.
        /// </summary>
        public static readonly Dictionary<string, string[]> Examples = new Dictionary<string, string[]>
        {
            { "chicken", new[] { "1m", "2m", "3m", "5p", "5p", "5p", "7s", "8s", "9s", "E", "E", "E", "C", "C" } },
            { "ping", new[] { "1m", "2m", "3m", "4p", "5p", "6p", "2s", "3s", "4s", "7s", "8s", "9s", "N", "N" } },
            { "pungs", new[] { "3m", "3m", "3m", "6p", "6p", "6p", "9s", "9s", "9s", "E", "E", "E", "C", "C" } },
            { "half", new[] { "1m", "2m", "3m", "5m", "6m", "7m", "9m", "9m", "9m", "E", "E", "E", "N", "N" } },
            { "pairs", new[] { "1m", "1m", "5m", "5m", "3p", "3p", "8p", "8p", "2s", "2s", "E", "E", "C", "C" } },
            { "littleDragons", new[] { "C", "C", "C", "F", "F", "F", "P", "P", "1s", "2s", "3s", "7m", "8m", "9m" } },
            { "full", new[] { "1p", "2p", "3p", "4p", "5p", "6p", "7p", "7p", "7p", "8p", "8p", "9p", "9p", "9p" } },
            { "bigDragons", new[] { "C", "C", "C", "F", "F", "F", "P", "P", "P", "3m", "4m", "5m", "9s", "9s" } },
            { "mixed", new[] { "1m", "1m", "1m", "9p", "9p", "9p", "1s", "9s", "9s", "E", "S", "W", "N", "N" } },
            { "honours", new[] { "E", "E", "E", "S", "S", "S", "W", "W", "W", "C", "C", "F", "F", "F" } },
            { "kongs", new[] { "2m", "2m", "2m", "2m", "5p", "5p", "5p", "5p", "8s", "8s", "8s", "8s", "E", "E", "E", "E", "N", "N" } },
            { "smallWinds", new[] { "E", "E", "E", "S", "S", "S", "W", "W", "W", "N", "N", "3m", "4m", "5m" } },
            { "bigWinds", new[] { "E", "E", "E", "S", "S", "S", "W", "W", "W", "N", "N", "N", "C", "C" } },
            { "orphans", new[] { "1m", "9m", "1p", "9p", "1s", "9s", "E", "S", "W", "N", "C", "F", "P", "1m" } },
            { "gates", new[] { "1m", "1m", "1m", "2m", "3m", "4m", "5m", "6m", "7m", "8m", "9m", "9m", "9m", "5m" } },
        };
        /// <summary>
        /// Save and IsDefault walk this array and index the cache by each key, so the cache must
        /// hold every key listed here.
        /// </summary>
        public static readonly (string key, string label, int defaultPoints)[] AllRules =
        {
            ("chicken", "Chicken Hand", 0),
            ("ping", "Ping Hu", 1),
            ("pungs", "All Pongs", 3),
            ("half", "Half Flush", 3),
            ("pairs", "Seven Pairs", 4),
            ("littleDragons", "Little 3 Dragons", 5),
            ("full", "Full Flush", 7),
            ("bigDragons", "Big 3 Dragons", 8),
            ("mixed", "Mixed Terminals", 4),
            ("honours", "All Honours", 10),
            ("kongs", "Four Kongs", 12),
            ("smallWinds", "Small 4 Winds", 10),
            ("bigWinds", "Big 4 Winds", 15),
            ("orphans", "13 Orphans", 13),
            ("gates", "Nine Gates", 15),
            ("heaven", "Tian Hu", 13),
            ("earth", "Di Hu", 13),
            ("dragon", "PONG Naga", 2),
            ("chemo", "Che Mo", 2),
            ("concealed", "Tangan Tertutup", 1),
            ("noFlower", "Tanpa Bunga", 1),
            ("seatFlower", "Bunga Kursi", 0),
        };
        /// <summary>
        /// Shared cache for every method below; null means it has not been loaded yet.
        /// </summary>
        private static Dictionary<string, RuleEntry> current;
        public static Dictionary<string, RuleEntry> Get()
        {
            if (current != null) { return current; }
            current = new Dictionary<string, RuleEntry>();
            // Every rule starts enabled at its default points, so any rule missing from the saved
            // JSON keeps its default.
            foreach (var e in AllRules) { current[e.key] = new RuleEntry(true, e.defaultPoints); }
            var saved = PlayerPrefs.GetString("lorvevan-custom-rules", "");
            if (!string.IsNullOrEmpty(saved))
            {
                // A parse or cast failure ends the loop. Overrides applied before the failure stay
                // in place, and the rest keep their defaults.
                try
                {
                    foreach (var prop in JObject.Parse(saved))
                    {
                        // Saved keys that are not in AllRules are ignored.
                        if (!current.ContainsKey(prop.Key)) { continue; }
                        var value = prop.Value;
                        if (value["enabled"] != null) { current[prop.Key].enabled = (bool)value["enabled"]; }
                        // Clamped to 0..99: a saved 150 becomes 99, and a saved -3 becomes 0.
                        if (value["points"] != null) { current[prop.Key].points = Math.Max(0, Math.Min(99, (int)value["points"])); }
                    }
                }
                catch { /* defaults take over */ }
            }
            return current;
        }
        /// <summary>
        /// Does nothing unless Get has already built the cache.
        /// </summary>
        public static void Save()
        {
            if (current == null) { return; }
            var sparse = new JObject();
            foreach (var e in AllRules)
            {
                var v = current[e.key];
                // Sparse output: setting "chicken" to disabled with its default 0 points writes
                // only {"chicken":{"enabled":false}}.
                if (v.enabled && v.points == e.defaultPoints) { continue; }
                var r = new JObject();
                if (!v.enabled) { r["enabled"] = false; }
                if (v.points != e.defaultPoints) { r["points"] = v.points; }
                sparse[e.key] = r;
            }
            PlayerPrefs.SetString("lorvevan-custom-rules", sparse.ToString(Newtonsoft.Json.Formatting.None));
            PlayerPrefs.Save();
        }
        /// <summary>
        /// Drops any unsaved in-memory edits and reads the stored values again.
        /// </summary>
        public static void Reload() { current = null; Get(); }
        /// <summary>
        /// The stored key is deleted before Get runs, so the cache is rebuilt from defaults only.
        /// </summary>
        public static void Reset() { current = null; PlayerPrefs.DeleteKey("lorvevan-custom-rules"); PlayerPrefs.Save(); Get(); }
        /// <summary>
        /// Unlike Save, writes every rule with both fields, whether or not it is at its default.
        /// </summary>
        public static JObject ToJson()
        {
            var obj = new JObject();
            var store = Get();
            foreach (var kv in store)
            {
                var v = kv.Value;
                var r = new JObject { ["enabled"] = v.enabled, ["points"] = v.points };
                obj[kv.Key] = r;
            }
            return obj;
        }
        /// <summary>
        /// True only when each rule is enabled and at its default points.
        /// </summary>
        public static bool IsDefault()
        {
            var store = Get();
            foreach (var e in AllRules)
            {
                if (!store[e.key].enabled || store[e.key].points != e.defaultPoints) { return false; }
            }
            return true;
        }
    }

}
