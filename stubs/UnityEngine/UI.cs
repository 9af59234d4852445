// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.Events, CanvasGroup): written from the game's callers.
// Graphics keep what the game sets and are found by the EventSystem's raycast; buttons, sliders, input
// fields and scroll views react to the pointer events as Unity's do. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var call in listeners.ToArray()) call(); }
    }
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg) { foreach (var call in listeners.ToArray()) call(arg); }
    }
}

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        readonly List<(Vector3 position, Color color, Vector2 uv)> vertices = new List<(Vector3, Color, Vector2)>();
        readonly List<int> indices = new List<int>();
        public void Clear() { vertices.Clear(); indices.Clear(); }
        public void AddVert(Vector3 position, Color color, Vector2 uv0) => vertices.Add((position, color, uv0));
        public void AddTriangle(int a, int b, int c) => indices.AddRange(new[] { a, b, c });
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        /// <summary>Unity builds the mesh here; nothing is drawn in this stand-in.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }
    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1;
    }
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
    }

    public class TextGenerator
    {
        readonly Text owner;
        internal TextGenerator(Text owner) { this.owner = owner; }
        /// <summary>Four vertices per visible character the font has.</summary>
        public int vertexCount => owner.font ? (owner.text ?? "").Count(c => !char.IsWhiteSpace(c) && owner.font.HasCharacter(c)) * 4 : 0;
    }
    public class Text : MaskableGraphic
    {
        TextGenerator generator;
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public bool supportRichText { get; set; } = true;
        public TextGenerator cachedTextGenerator => generator ??= new TextGenerator(this);
    }

    public class Shadow : MonoBehaviour
    {
        public Color effectColor { get; set; } = new Color(0, 0, 0, .5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1, -1);
    }
    [RequireComponent(typeof(RectTransform))]
    public class Mask : MonoBehaviour { public bool showMaskGraphic { get; set; } = true; }
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : MonoBehaviour { }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
    }
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public bool interactable { get; set; } = true;
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, selectedColor = Color.white, disabledColor = Color.white };
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public Graphic targetGraphic { get; set; }
        protected virtual void Awake() { targetGraphic ??= GetComponent<Graphic>(); }
        public bool IsInteractable()
        {
            if (!interactable) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var group in t.GetComponents<CanvasGroup>()) if (group.enabled && !group.interactable) return false;
            return true;
        }
        public virtual void OnPointerDown(PointerEventData eventData) { }
        /// <summary>
        /// Pressing and releasing change no state, so the colors block is never applied to
        /// targetGraphic. Unity tints the graphic by state under the ColorTint transition.
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button triggers the click here, unlike Unity's Button, which reacts only
            // to the left button.
            if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }

    public class Slider : Selectable, IDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public class SliderEvent : UnityEvent<float> { }
        float current;
        RectTransform handle;
        public RectTransform handleRect { get => handle; set { handle = value; PlaceHandle(); } }
        public Direction direction { get; set; }
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == current) return;
                current = v;
                PlaceHandle();
                onValueChanged.Invoke(v);
            }
        }
        float Normalized => maxValue > minValue ? (current - minValue) / (maxValue - minValue) : 0;
        void PlaceHandle()
        {
            if (!handleRect) return;
            bool horizontal = direction == Direction.LeftToRight || direction == Direction.RightToLeft;
            bool reverse = direction == Direction.RightToLeft || direction == Direction.TopToBottom;
            float t = reverse ? 1 - Normalized : Normalized;
            handleRect.anchorMin = horizontal ? new Vector2(t, 0) : new Vector2(0, t);
            handleRect.anchorMax = horizontal ? new Vector2(t, 1) : new Vector2(1, t);
            handleRect.anchoredPosition = Vector2.zero;
        }
        void Follow(PointerEventData e)
        {
            if (!IsInteractable()) return;
            var r = (RectTransform)transform;
            var local = r.InverseTransformPoint(new Vector3(e.position.x, e.position.y, 0));
            var rect = r.rect;
            bool horizontal = direction == Direction.LeftToRight || direction == Direction.RightToLeft;
            float t = horizontal ? Mathf.InverseLerp(rect.xMin, rect.xMax, local.x) : Mathf.InverseLerp(rect.yMin, rect.yMax, local.y);
            if (direction == Direction.RightToLeft || direction == Direction.TopToBottom) t = 1 - t;
            value = Mathf.Lerp(minValue, maxValue, t);
        }
        public override void OnPointerDown(PointerEventData e) => Follow(e);
        public void OnDrag(PointerEventData e) => Follow(e);
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        public class OnChangeEvent : UnityEvent<string> { }
        string current = "";
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public string text
        {
            get => current;
            set
            {
                var v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (textComponent) textComponent.text = v;
                if (placeholder) placeholder.enabled = v.Length == 0;
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
        /// <summary>A click gives the field the keyboard.</summary>
        public void OnPointerClick(PointerEventData e) { if (IsInteractable()) EventSystem.current?.SetSelectedGameObject(gameObject); }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public RectTransform viewport { get; set; }
        public RectTransform content { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        /// <summary>
        /// Nothing here handles the scroll wheel, so scrollSensitivity has no effect. In Unity,
        /// ScrollRect also moves content on scroll events.
        /// </summary>
        public float scrollSensitivity { get; set; } = 1;

        RectTransform View => viewport ? viewport : (RectTransform)transform;
        /// <summary>Content's vertical extent in the viewport's space, and how much of it is hidden.</summary>
        (float min, float hidden) Extent()
        {
            var r = content.rect;
            float bottom = content.localPosition.y + r.yMin;
            for (var t = content.parent; t != null && t != View; t = t.parent) bottom += t.localPosition.y;
            return (bottom, r.height - View.rect.height);
        }
        public float verticalNormalizedPosition
        {
            get
            {
                if (!content) return 0;
                var (min, hidden) = Extent();
                if (hidden <= 0) return View.rect.yMin > min ? 1 : 0;
                return (View.rect.yMin - min) / hidden;
            }
            set
            {
                if (!content) return;
                var (min, hidden) = Extent();
                float v = movementType == MovementType.Clamped ? Mathf.Clamp01(value) : value;
                float target = View.rect.yMin - v * Math.Max(0, hidden);
                content.anchoredPosition += new Vector2(0, target - min);
            }
        }
        public void OnBeginDrag(PointerEventData e) { }
        public void OnDrag(PointerEventData e)
        {
            if (!content) return;
            if (vertical)
            {
                var (_, hidden) = Extent();
                float next = verticalNormalizedPosition - (hidden > 0 ? e.delta.y / hidden : 0);
                // When the drag ends, Elastic and Unrestricted content stays wherever the drag
                // left it, with no inertia or spring back. In Unity, Elastic pulls the content
                // back into range after release.
                verticalNormalizedPosition = movementType == MovementType.Clamped ? Mathf.Clamp01(next) : next;
            }
            // The horizontal drag adds the raw delta, so it is never clamped or sprung back,
            // whatever movementType says.
            if (horizontal) content.anchoredPosition += new Vector2(e.delta.x, 0);
        }
        public void OnEndDrag(PointerEventData e) { }
    }
}
