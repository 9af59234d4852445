// Stand-in for the Unity player that hosts the game: it builds the scene's one GameObject with LorvevanApp,
// runs the frames, and turns plain text commands into the pointer, keys and typing a person would use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using SelvoTec;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityPlayer
{
    public sealed class Player
    {
        public LorvevanApp App { get; }

        /// <summary>Starts the game with its saved data in dataDir.</summary>
        public Player(string dataDir)
        {
            var info = typeof(LorvevanApp).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            Host.Start(dataDir, info?.InformationalVersion ?? "1.0");
            App = new GameObject("Lorvevan").AddComponent<LorvevanApp>();
            Frame();
        }

        /// <summary>One frame, paced to Application.targetFrameRate.</summary>
        public void Frame()
        {
            var started = Host.Elapsed;
            Host.Frame();
            // Unity's player runs its frame loop by itself, but this stub advances a frame only
            // when called. It then sleeps what is left of 1/targetFrameRate, at least 1 ms, and
            // takes a rate of zero or below as 60: a 4 ms frame at 60 sleeps about 12.7 ms.
            int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            var rest = 1.0 / rate - (Host.Elapsed - started);
            Thread.Sleep(TimeSpan.FromSeconds(Math.Max(rest, 0.001)));
        }

        public void Wait(float seconds)
        {
            var until = Host.Elapsed + seconds;
            do Frame(); while (Host.Elapsed < until && !Host.QuitRequested);
        }

        /// <summary>Runs one command and answers what it printed.</summary>
        public string Run(string line)
        {
            var parts = line.Trim().Split(' ', 2);
            string verb = parts[0].ToLowerInvariant(), rest = parts.Length > 1 ? parts[1] : "";
            float[] n = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => float.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : float.NaN).ToArray();
            switch (verb)
            {
                case "": return "";
                case "screen": return Screen();
                case "click": return Click(rest);
                case "tap" when n.Length == 2 && !n.Any(float.IsNaN): Tap(new Vector2(n[0], n[1])); return "";
                case "drag" when n.Length == 4 && !n.Any(float.IsNaN): Drag(new Vector2(n[0], n[1]), new Vector2(n[2], n[3])); return "";
                case "key":
                    if (!Enum.TryParse<KeyCode>(rest, true, out var key)) return "no key " + rest + "\n";
                    Input.PressKey(key); Frame(); return "";
                case "type": return Type(rest);
                case "wait" when n.Length == 1 && !float.IsNaN(n[0]): Wait(n[0]); return "";
                case "quit": Application.Quit(); return "";
                default: return "commands: screen | click LABEL | tap X Y | drag X1 Y1 X2 Y2 | key NAME | type TEXT | wait SECONDS | quit\n";
            }
        }

        public void Tap(Vector2 at)
        {
            Input.MoveMouse(at); Input.PressMouse(); Frame();
            Input.ReleaseMouse(); Frame(); Frame();
        }

        public void Drag(Vector2 from, Vector2 to)
        {
            Input.MoveMouse(from); Input.PressMouse(); Frame();
            const int Steps = 12;
            // The pointer moves in 12 equal steps, one frame each, so a drag from 0,0 to 120,0
            // passes 10,0, then 20,0, and so on. In Unity the pointer follows whatever positions
            // the system reports.
            for (int i = 1; i <= Steps; i++) { Input.MoveMouse(from + (to - from) * (i / (float)Steps)); Frame(); }
            Input.ReleaseMouse(); Frame(); Frame();
        }

        static string Label(Button b) => b.GetComponentsInChildren<Text>().Select(t => t.text).FirstOrDefault(t => !string.IsNullOrEmpty(t)) ?? "";
        static string Show(string s) => "\"" + (s ?? "").Replace("\n", " / ") + "\"";
        static string At(Vector2 p) => ((int)Math.Round(p.x)).ToString(CultureInfo.InvariantCulture) + "," + ((int)Math.Round(p.y)).ToString(CultureInfo.InvariantCulture);

        /// <summary>Everything on the UI, back to front, that a person can see: on screen, in its masks, not under an opaque panel drawn later.</summary>
        public List<RectTransform> VisibleElements()
        {
            var drawn = UnityEngine.Object.FindObjectsByType<Canvas>(FindObjectsSortMode.None).Where(c => c.transform.parent == null)
                .SelectMany(c => c.GetComponentsInChildren<RectTransform>()).Where(Host.Visible).ToList();
            var opaque = drawn.Select((rect, order) => (rect, order)).Where(e => Opacity(e.rect) >= .9f).ToList();
            return drawn.Where((rect, order) =>
            {
                var center = Host.ScreenCenter(rect);
                return !opaque.Any(o => o.order > order && !Within(o.rect, rect) && Host.Covers(o.rect, center));
            }).ToList();
        }
        static float Opacity(RectTransform rect)
        {
            var graphic = rect.GetComponent<Graphic>();
            if (!(graphic is Image || graphic is RawImage) || !graphic.enabled) return 0;
            float alpha = graphic.color.a;
            for (Transform t = rect; t != null; t = t.parent)
                foreach (var group in t.GetComponents<CanvasGroup>()) alpha *= group.alpha;
            return alpha;
        }
        static bool Within(Transform child, Transform ancestor)
        {
            for (var t = child; t != null; t = t.parent) if (t == ancestor) return true;
            return false;
        }

        public string Screen()
        {
            var text = new StringBuilder();
            foreach (var rect in VisibleElements())
            {
                var at = At(Host.ScreenCenter(rect));
                var button = rect.GetComponent<Button>();
                var field = rect.GetComponent<InputField>();
                var slider = rect.GetComponent<Slider>();
                var tile = rect.GetComponent<DragTile>();
                var label = rect.GetComponent<Text>();
                if (button && button.enabled)
                {
                    var name = Label(button);
                    text.Append("button ").Append(Show(name)).Append(string.IsNullOrEmpty(name) ? " [" + rect.name + "]" : "")
                        .Append(' ').Append(at).Append(button.interactable ? "" : " (disabled)").Append('\n');
                }
                else if (field) text.Append("input ").Append(Show(field.text)).Append(" (").Append(field.placeholder is Text hint ? hint.text : "").Append(") ").Append(at)
                    .Append(EventSystem.current && EventSystem.current.currentSelectedGameObject == field.gameObject ? " *" : "").Append('\n');
                else if (slider) text.Append("slider ").Append(slider.value.ToString("0.00", CultureInfo.InvariantCulture)).Append(" from ")
                    .Append(At(Host.ScreenCenter(slider.handleRect ? slider.handleRect : rect))).Append(" width ").Append((int)rect.rect.width).Append('\n');
                else if (tile) text.Append("tile ").Append(tile.TileId).Append(' ').Append(at).Append('\n');
                else if (label && label.enabled && !string.IsNullOrWhiteSpace(label.text) && !rect.GetComponentInParent<InputField>()
                    && !(rect.GetComponentInParent<Button>() is Button owner && Label(owner) == label.text))
                    text.Append("text ").Append(Show(label.text)).Append(' ').Append(at).Append('\n');
            }
            return text.Append('\n').ToString();
        }

        /// <summary>The first active, interactable button with this label (or this first line) that nothing covers, tapped at its centre.</summary>
        public string Click(string name)
        {
            var buttons = VisibleElements().Select(r => r.GetComponent<Button>())
                .Where(b => b && b.enabled && b.interactable && (Label(b) == name || Label(b)?.Split('\n')[0] == name)).ToList();
            if (buttons.Count == 0) return "no button " + Show(name) + "\n";
            var target = buttons.FirstOrDefault(b => ExecuteEvents.GetEventHandler<IPointerClickHandler>(Host.Raycast(Host.ScreenCenter((RectTransform)b.transform))) == b.gameObject);
            if (!target) return "button " + Show(name) + " is covered\n";
            Tap(Host.ScreenCenter((RectTransform)target.transform));
            return "";
        }

        /// <summary>Types into the input field last tapped, else the first one on screen.</summary>
        public string Type(string value)
        {
            var selected = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
            var field = selected && selected.activeInHierarchy ? selected.GetComponent<InputField>() : null;
            if (!field) field = VisibleElements().Select(r => r.GetComponent<InputField>()).FirstOrDefault(f => f && f.IsInteractable());
            if (!field) return "no input field\n";
            // The whole text lands in one step and one frame, after the field's current text. In
            // Unity, typing reaches an InputField one key event at a time, at its caret.
            field.text += value;
            Frame();
            return "";
        }
    }
}
