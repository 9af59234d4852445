// Stand-in for Unity's RectTransform, Canvas and RectTransformUtility: written from the game's callers.
// Layout follows Unity's rules (anchors, pivot, sizeDelta, anchoredPosition); a screen-space overlay canvas
// covers the Screen, so a UI element's world position is its position in screen pixels.
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(.5f, .5f);
        public Vector2 anchorMax { get; set; } = new Vector2(.5f, .5f);
        public Vector2 pivot { get; set; } = new Vector2(.5f, .5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        Canvas RootCanvas => parent == null ? GetComponent<Canvas>() : null;
        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

        public Rect rect
        {
            get
            {
                Vector2 size;
                var canvas = RootCanvas;
                // Any root Canvas is sized to the screen here, whatever its renderMode; Unity does
                // so only for screen-space canvases and lets a world-space one keep its own
                // RectTransform size.
                if (canvas) size = new Vector2(Screen.width, Screen.height) / canvas.scaleFactor;
                else
                {
                    var p = ParentRect;
                    size = new Vector2(p.width * (anchorMax.x - anchorMin.x), p.height * (anchorMax.y - anchorMin.y)) + sizeDelta;
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
        Vector2 AnchorReference
        {
            get
            {
                var p = ParentRect;
                var min = new Vector2(p.x + p.width * anchorMin.x, p.y + p.height * anchorMin.y);
                var max = new Vector2(p.x + p.width * anchorMax.x, p.y + p.height * anchorMax.y);
                return new Vector2(Mathf.Lerp(min.x, max.x, pivot.x), Mathf.Lerp(min.y, max.y, pivot.y));
            }
        }
        public override Vector3 localPosition
        {
            get
            {
                if (RootCanvas) return new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
                var p = AnchorReference + anchoredPosition;
                return new Vector3(p.x, p.y, storedPosition.z);
            }
            set { storedPosition.z = value.z; anchoredPosition = new Vector2(value.x, value.y) - AnchorReference; }
        }
        public override Vector3 localScale
        {
            get { var canvas = RootCanvas; return canvas ? Vector3.one * canvas.scaleFactor : storedScale; }
            set => storedScale = value;
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }

        /// <summary>Whether a screen point falls inside this rectangle.</summary>
        internal bool Contains(Vector2 screen)
        {
            var local = InverseTransformPoint(new Vector3(screen.x, screen.y, 0));
            return rect.Contains(new Vector2(local.x, local.y));
        }
        internal Vector2 ScreenCenter { get { var c = rect.center; return TransformPoint(new Vector3(c.x, c.y, 0)); } }

        internal override void CopyTo(Transform target)
        {
            base.CopyTo(target);
            var r = (RectTransform)target;
            r.anchorMin = anchorMin; r.anchorMax = anchorMax; r.pivot = pivot; r.anchoredPosition = anchoredPosition; r.sizeDelta = sizeDelta;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100;
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        /// <summary>From a CanvasScaler that scales with the screen size: Unity's width/height match.</summary>
        public float scaleFactor
        {
            get
            {
                var scaler = GetComponent<CanvasScaler>();
                // Only ScaleWithScreenSize scales, and always by matching width or height; Unity
                // also honours the scaler's screenMatchMode, its own scaleFactor in
                // ConstantPixelSize and the screen DPI in ConstantPhysicalSize.
                if (!scaler || scaler.uiScaleMode != CanvasScaler.ScaleMode.ScaleWithScreenSize) return 1;
                float w = Mathf.Log(Screen.width / scaler.referenceResolution.x, 2), h = Mathf.Log(Screen.height / scaler.referenceResolution.y, 2);
                return Mathf.Pow(2, Mathf.Lerp(w, h, scaler.matchWidthOrHeight));
            }
        }
        /// <summary>Layout is computed when it is read, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera camera, Vector3 world) => camera ? (Vector2)camera.WorldToScreenPoint(world) : new Vector2(world.x, world.y);
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screen, Camera camera, out Vector2 local)
        {
            // The camera is ignored and the result is always true; Unity casts the point through
            // the camera and returns false when it does not reach the rectangle's plane.
            var p = rect.InverseTransformPoint(new Vector3(screen.x, screen.y, 0));
            local = new Vector2(p.x, p.y);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public float matchWidthOrHeight { get; set; }
    }
    [RequireComponent(typeof(RectTransform))]
    public sealed class GraphicRaycaster : Behaviour { }
}
