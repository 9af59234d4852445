// Stand-in for Unity's EventSystem, StandaloneInputModule and ExecuteEvents: written from the game's
// callers. Each frame the mouse, as Input has it, becomes pointer-down, drag and pointer-up/click events on
// the topmost Graphic under it (raycastTarget, CanvasGroup.blocksRaycasts and masks respected).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 delta { get; set; }
        /// <summary>
        /// Always null here; Unity gives the camera of the pressed canvas when that canvas is not a
        /// screen-space overlay.
        /// </summary>
        public Camera pressEventCamera => null;
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public bool dragging { get; set; }
        public bool eligibleForClick { get; set; }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, e) => h.OnBeginDrag((PointerEventData)e);
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, e) => h.OnDrag((PointerEventData)e);
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, e) => h.OnEndDrag((PointerEventData)e);

        static IEnumerable<T> Handlers<T>(GameObject target) =>
            target.GetComponents<Component>().OfType<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled);

        /// <summary>Sends the event to every enabled handler on the object; true when one took it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (!target) return false;
            var handlers = Handlers<T>(target).ToArray();
            foreach (var handler in handlers)
            {
                try { functor(handler, eventData); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
            return handlers.Length > 0;
        }
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root ? root.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Any()) return t.gameObject;
            return null;
        }
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handler = GetEventHandler<T>(root);
            Execute(handler, eventData, functor);
            return handler;
        }
    }

    public class EventSystem : MonoBehaviour
    {
        const float DragThreshold = 10;
        static EventSystem active;
        PointerEventData pointer;
        public static EventSystem current { get => active ? active : null; set => active = value; }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        void Awake() { if (!active) active = this; }

        /// <summary>StandaloneInputModule's part: the mouse, as Input has it this frame.</summary>
        internal void Process()
        {
            Vector2 position = Input.mousePosition;
            if (Input.GetMouseButtonDown(0))
            {
                var hit = Raycast(position);
                pointer = new PointerEventData(this) { position = position, pressPosition = position, eligibleForClick = true };
                pointer.pointerPress = ExecuteEvents.ExecuteHierarchy(hit, pointer, ExecuteEvents.pointerDownHandler)
                    ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
                pointer.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(hit);
            }
            if (pointer == null) return;
            pointer.delta = position - pointer.position;
            pointer.position = position;
            if (!pointer.dragging && pointer.pointerDrag && (position - pointer.pressPosition).magnitude >= DragThreshold)
            {
                ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.beginDragHandler);
                pointer.dragging = true;
                if (pointer.pointerPress != pointer.pointerDrag)
                {
                    ExecuteEvents.Execute(pointer.pointerPress, pointer, ExecuteEvents.pointerUpHandler);
                    pointer.eligibleForClick = false;
                    pointer.pointerPress = null;
                }
            }
            if (pointer.dragging && pointer.delta != Vector2.zero) ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.dragHandler);
            if (!Input.GetMouseButtonUp(0)) return;
            ExecuteEvents.Execute(pointer.pointerPress, pointer, ExecuteEvents.pointerUpHandler);
            var over = ExecuteEvents.GetEventHandler<IPointerClickHandler>(Raycast(position));
            if (pointer.eligibleForClick && pointer.pointerPress && pointer.pointerPress == over)
                ExecuteEvents.Execute(pointer.pointerPress, pointer, ExecuteEvents.pointerClickHandler);
            if (pointer.dragging) ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.endDragHandler);
            pointer = null;
        }

        /// <summary>The GameObject of the topmost graphic that takes the pointer at a screen point.</summary>
        internal static GameObject Raycast(Vector2 screen) => RaycastAll(screen).FirstOrDefault()?.gameObject;

        /// <summary>Graphics under a screen point, topmost first.</summary>
        internal static List<Graphic> RaycastAll(Vector2 screen)
        {
            var hits = new List<(int sorting, int order, Graphic graphic)>();
            int order = 0;
            // Every root Canvas is searched whether or not it has a GraphicRaycaster, which Unity
            // needs on a canvas before its graphics take the pointer.
            foreach (var canvas in Object.FindObjectsByType<Canvas>(FindObjectsSortMode.None).Where(c => c.transform.parent == null))
                Visit(canvas.transform, canvas.sortingOrder, new List<RectTransform>(), screen, hits, ref order);
            return hits.OrderByDescending(h => h.sorting).ThenByDescending(h => h.order).Select(h => h.graphic).ToList();
        }
        /// <summary>Whether a mask on this object clips its children.</summary>
        internal static bool Clips(Transform t) =>
            t.GetComponent<Mask>() is Mask m && m.enabled || t.GetComponent<RectMask2D>() is RectMask2D r && r.enabled;
        static void Visit(Transform t, int sorting, List<RectTransform> masks, Vector2 screen, List<(int, int, Graphic)> hits, ref int order)
        {
            if (!t.gameObject.activeSelf) return;
            if (t.GetComponents<CanvasGroup>().Any(g => g.enabled && !g.blocksRaycasts)) return;
            var canvas = t.GetComponent<Canvas>();
            if (canvas && canvas.enabled && canvas.overrideSorting) sorting = canvas.sortingOrder;
            if (t is RectTransform rect && Clips(t))
                masks = new List<RectTransform>(masks) { rect };
            foreach (var g in t.GetComponents<Graphic>())
                if (g.enabled && g.raycastTarget && g.rectTransform.Contains(screen) && masks.All(k => k.Contains(screen)))
                    hits.Add((sorting, order, g));
            order++;
            foreach (Transform child in t) Visit(child, sorting, masks, screen, hits, ref order);
        }
    }

    /// <summary>
    /// An empty component here: its work is EventSystem.Process, which Host.Frame calls each frame.
    /// </summary>
    public class StandaloneInputModule : MonoBehaviour { }
}
