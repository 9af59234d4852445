/*
 * Gives a tile a draggable UI proxy. When Physical is set, the rect follows the 3D tile's
 * projection on screen, and dragging moves that tile over a plane above the table. Without
 * Physical, the rect itself is dragged. On release, the tile is either finished through the owner,
 * rearranged by its table x position, or returned home with a cancel.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SelvoTec {
public class DragTile : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler {
    public LorvevanApp Owner; public string TileId; public Transform Physical; public Camera WorldCamera;
    private RectTransform rect; private Vector2 home, startScreen; private Quaternion rotation; private Vector3 scale, worldHome, grabOffset;
    private bool dragging; private CanvasGroup hits; private Canvas top; private TileMotion motion;
    void LateUpdate() {
        if (!Physical || dragging) return;
        rect = GetComponent<RectTransform>();
        var renderers = Physical.GetComponentsInChildren<Renderer>(); if (renderers.Length == 0) return;
        // The bounds are seeded from the first renderer even if it is disabled, then grown by
        // every enabled renderer.
        var b = renderers[0].bounds; foreach (var x in renderers) if (x.enabled) b.Encapsulate(x.bounds);
        Vector2 min = Vector2.one * float.MaxValue, max = Vector2.one * float.MinValue;
        // The bits of i pick the corner signs; i = 5 (binary 101) gives +x, −y, +z.
        for (int i = 0; i < 8; i++) {
            var point = b.center + Vector3.Scale(b.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
            var screen = WorldCamera.WorldToScreenPoint(point); Vector2 local; RectTransformUtility.ScreenPointToLocalPointInRectangle(rect.parent as RectTransform, screen, null, out local);
            min = Vector2.Min(min, local); max = Vector2.Max(max, local);
        }
        // A minimum size of 30 by 42 keeps small or distant tiles easy to hit.
        rect.anchoredPosition = (min + max) / 2; rect.sizeDelta = Vector2.Max(max - min, new Vector2(30, 42));
    }
    Vector3 TablePoint(Vector2 screen) {
        // The plane lies 0.25 above the tile's resting height. A ray that misses it, for example
        // one parallel to the plane, falls back to the home position.
        var plane = new Plane(Vector3.up, new Vector3(0, worldHome.y + .25f, 0)); var ray = WorldCamera.ScreenPointToRay(screen); 
        if (!plane.Raycast(ray, out var distance)) return worldHome; return ray.GetPoint(distance);
    }
    public void OnBeginDrag(PointerEventData e) {
        if (!Owner.CanDrag(TileId)) return;
        rect = GetComponent<RectTransform>(); home = rect.anchoredPosition; rotation = rect.localRotation; scale = rect.localScale; startScreen = e.position;
        dragging = true; Owner.BeginTileDrag(); rect.SetAsLastSibling();
        // Turning off raycasts on the dragged proxy lets whatever is under the pointer receive
        // events during the drag.
        hits = gameObject.AddComponent<CanvasGroup>(); hits.blocksRaycasts = false;
        // A physical tile is lifted by 0.25. A flat tile instead gets its own canvas at sorting
        // order 100, is scaled by 1.16, and is tilted by −4 degrees so it draws above its
        // siblings.
        if (Physical) {
            worldHome = Physical.position; motion = Physical.GetComponent<TileMotion>(); motion.ExternallyControlled = true;
            // grabOffset keeps the same point of the tile under the pointer instead of snapping
            // the tile's centre to it.
            grabOffset = worldHome + Vector3.up * .25f - TablePoint(e.position); Physical.position = worldHome + Vector3.up * .25f;
        } else { top = gameObject.AddComponent<Canvas>(); top.overrideSorting = true; top.sortingOrder = 100; rect.localScale = scale * 1.16f; rect.localRotation = Quaternion.Euler(0, 0, -4); }
    }
    public void OnDrag(PointerEventData e) {
        if (!dragging) return;
        if (Physical) Physical.position = TablePoint(e.position) + grabOffset;
        else if (RectTransformUtility.ScreenPointToLocalPointInRectangle(rect.parent as RectTransform, e.position, e.pressEventCamera, out var local)) rect.anchoredPosition = local;
    }
    public void OnEndDrag(PointerEventData e) {
        if (!dragging) return; dragging = false; if (hits) Destroy(hits); if (top) Destroy(top);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rect.parent as RectTransform, e.position, e.pressEventCamera, out var localInside);
        // For a physical tile, the pointer must rise at least 30 px per 1080 of screen height (60
        // px at 2160). It must also end within the parent's width minus a 20 px margin and between
        // −500 and 420 vertically.
        bool inside = Physical
            ? e.position.y - startScreen.y >= Screen.height * 30f / 1080f
              && Mathf.Abs(localInside.x) < (rect.parent as RectTransform).rect.width / 2 - 20 && localInside.y > -500 && localInside.y < 420
            : IsDropInside(localInside);
        if (Physical) {
            // The tile returns to its home spot before the owner acts. From and To are both set
            // there so that it rests in place.
            Physical.position = worldHome;
            if (motion) { motion.From = motion.To = Physical.localPosition; motion.ExternallyControlled = false; }
        }
        if (inside && Owner.CanDiscard(TileId)) { Owner.FinishTileDrag(TileId, e.position); return; }
        // A sideways move of more than 20 px per 1920 of screen width counts as a rearrangement,
        // using the table x position under the pointer.
        if (Physical && Mathf.Abs(e.position.x - startScreen.x) > Screen.width * 20f / 1920) { var world = TablePoint(e.position); Owner.RearrangeTile(TileId, world.x); return; }
        rect.anchoredPosition = home; rect.localRotation = rotation; rect.localScale = scale; Owner.CancelTileDrag();
    }
    public void OnPointerClick(PointerEventData e) { if (Owner.CanDrag(TileId)) Owner.SelectTile(TileId); }
    /// <summary>
    /// Uses a fixed rectangle in the parent's local units, roughly the central play area of a 1920
    /// by 1080 layout.
    /// </summary>
    public static bool IsDropInside(Vector2 p) { return p.x >= -920 && p.x <= 920 && p.y >= -340 && p.y <= 360; }
}}
