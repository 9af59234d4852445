/*
 * Three per-frame UI behaviours. One sets a caption from the time left until End, one shows a die
 * face that cycles until RevealAt, and one keeps a label over a world point.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SelvoTec
{
    public class MachineStageLabel : MonoBehaviour
    {
        public long End;
        public string First, Second;
        public int Count;
        public int[] Dice1, Dice2;
        private void Update()
        {
            // Seconds elapsed in a 6.5-second sequence that ends at End. With 3 s left, t is 3.5,
            // which picks the first-dice caption.
            var t = 6.5f - ((End - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) / 1000f);
            // Dice1 and Dice2 need at least two entries when set; null leaves out the sum text.
            var d1 = Dice1 == null ? "" : $" ({Dice1[0]}+{Dice1[1]}={Dice1[0] + Dice1[1]})";
            var d2 = Dice2 == null ? "" : $" ({Dice2[0]}+{Dice2[1]}={Dice2[0] + Dice2[1]})";
            GetComponent<Text>().text = t < 1.25f ? "PANEL TERBUKA · TILE MASUK"
                : t < 2.2f ? "MENGOCOK & MENYUSUN TILE"
                : t < 3.3f ? "MENGANGKAT EMPAT DINDING"
                : t < 4.05f ? "DADU PERTAMA" + d1 + " · TUNG = " + First
                : t < 4.85f ? "DADU KEDUA" + d2 + " · BUNTUT DI DINDING " + Second
                : t < 5.2f ? $"BUKA DINDING · {Count} TUMPUK DARI KIRI"
                : "TUNG 14 · NAN 13 · SHI 13 · PEI 13 TILE";
        }
    }

    public class LorvevanDie : MonoBehaviour
    {
        public int Value;
        public long RevealAt;
        public Image[] Dots;
        private void Update()
        {
            var rolling = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() < RevealAt;
            // While rolling, the face changes 12 times a second, cycling through 1 to 6.
            var shown = rolling ? 1 + (int)(Time.unscaledTime * 12f) % 6 : Value;
            // Dots must hold nine images. A value of 5 lights indices 0, 2, 4, 6 and 8; a value of
            // 6 lights 0, 2, 3, 5, 6 and 8.
            for (var i = 0; i < 9; i++)
            {
                var on = i == 4 && shown % 2 == 1 || shown >= 2 && (i == 0 || i == 8) || shown >= 4 && (i == 2 || i == 6)
                    || shown == 6 && (i == 3 || i == 5);
                Dots[i].enabled = on;
            }
            // Wobbles up to 14 degrees while rolling, then snaps upright once the value is
            // revealed.
            transform.localRotation = Quaternion.Euler(0f, 0f, rolling ? Mathf.Sin(Time.unscaledTime * 20f) * 14f : 0f);
        }
    }

    public class LorvevanWorldLabel : MonoBehaviour
    {
        public Camera Camera; public RectTransform Parent; public Vector3 Target; public Vector2 Offset;
        /// <summary>
        /// Runs in LateUpdate so it reads the camera after Update has moved it.
        /// </summary>
        private void LateUpdate()
        {
            var s = Camera.WorldToScreenPoint(Target);
            // Overlay canvases need a null camera for this conversion. If the conversion fails,
            // the label keeps its last position.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(Parent, s, Parent.GetComponentInParent<Canvas>().renderMode == RenderMode.ScreenSpaceOverlay ? null : Camera, out var p)) { ((RectTransform)transform).anchoredPosition = p + Offset; }
        }
    }
}
