/*
 * Keeps the canvas fitted to the current window. Update re-runs Refresh whenever the screen size
 * or safe area changes, and on desktop F11 or Alt+Enter toggles between windowed and borderless
 * full screen.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelvoTec {
public class DisplaySettings : MonoBehaviour {
    private int width;
    private int height;
    private Rect lastSafe;
    private void Start() { Refresh(); }
    private void Update() {
        if (!Application.isMobilePlatform && (Input.GetKeyDown(KeyCode.F11) || (Input.GetKeyDown(KeyCode.Return) && (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))))) Toggle();
        if (width != Screen.width || height != Screen.height || lastSafe != Screen.safeArea) Refresh();
    }
    public static void Toggle() {
        if (Application.isMobilePlatform) return;
        // The windowed size is capped at 1600x900 and leaves a margin on smaller displays; a
        // 1366x768 display gives 1286x668.
        if (Screen.fullScreenMode != FullScreenMode.Windowed) Screen.SetResolution(Mathf.Min(1600, Display.main.systemWidth - 80), Mathf.Min(900, Display.main.systemHeight - 100), FullScreenMode.Windowed);
        else Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, FullScreenMode.FullScreenWindow);
    }
    private void Refresh() {
        width = Screen.width; height = Screen.height; lastSafe = Screen.safeArea;
        var canvas = FindFirstObjectByType<Canvas>();
        if (!canvas) return;
        // Narrower than 16:9 matches width (0), otherwise height (1). For example, 4:3 gives 1.33,
        // which is below 1.78, so the scaler matches width.
        canvas.GetComponent<CanvasScaler>().matchWidthOrHeight = width / (float)height < 16f / 9f ? 0 : 1;
        var safe = canvas.transform.Find("Safe area") as RectTransform;
        if (!safe) return;
        // Converts the pixel safe area into normalized anchors, so the child named "Safe area"
        // covers exactly that region.
        safe.anchorMin = new Vector2(lastSafe.xMin / width, lastSafe.yMin / height); safe.anchorMax = new Vector2(lastSafe.xMax / width, lastSafe.yMax / height); safe.offsetMin = safe.offsetMax = Vector2.zero;
        Canvas.ForceUpdateCanvases(); GetComponent<LorvevanApp>()?.RefreshViewport();
    }}
}
