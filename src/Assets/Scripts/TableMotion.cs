/*
 * Two per-frame table visuals. TileMotion eases a tile from From to To over Duration seconds from
 * Started, raised by Arc at the midpoint, and leaves the transform alone while
 * ExternallyControlled is set. TurnSignal reads the match from GameService.State each frame and
 * pulses its frame while its player acts in a playing round.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SelvoTec
{
    /// <summary>Glides a table tile from From to To, with an optional arc, after Started; idle while something else moves it.</summary>
    public class TileMotion : MonoBehaviour
    {
        public const float Duration = .32f;
        public Vector3 From, To;
        public Quaternion Turn = Quaternion.identity;
        public float Started, Arc;
        public bool ExternallyControlled;

        private void Update()
        {
            if (ExternallyControlled) { return; }
            // Past Duration, t stays 1, so the tile is reset to To and Turn every frame.
            var t = Mathf.Clamp01((Time.time - Started) / Duration);
            var k = Mathf.SmoothStep(0f, 1f, t);
            transform.localPosition = Vector3.Lerp(From, To, k) + Vector3.up * Mathf.Sin(t * Mathf.PI) * Arc;
            transform.localRotation = Turn;
        }
    }

    /// <summary>Marks a seat's portrait while that player is the one to act.</summary>
    public class TurnSignal : MonoBehaviour
    {
        public GameService Service;
        public string PlayerId, PlayerName;
        public Image Frame;
        public Text Caption;
        private Color rest;
        private bool resting = true;

        private void Start() { if (Frame) { rest = Frame.color; } }

        private void Update()
        {
            var match = Service ? Service.State?["match"] as JObject : null;
            var active = (string)match?["phase"] == "playing" && (string)match["currentRound"]?["activePlayerId"] == PlayerId;
            // Idles while resting; the first inactive frame after a turn restores the colour and
            // clears the caption.
            if (!active && resting) { return; }
            resting = !active;
            if (Frame) { Frame.color = active ? Color.Lerp(rest, Color.white, .5f + .5f * Mathf.Sin(Time.unscaledTime * 6f)) : rest; }
            if (Caption) { Caption.text = active ? "GILIRAN " + PlayerName : ""; }
        }
    }
}
