/*
 * Asks a server for the newest version and, when it is newer than the running build, covers the
 * first canvas found with a full-screen update prompt built in code. CheckForUpdate stores the
 * server base and the callback, and CheckVersion fetches the version JSON. Whenever no prompt is
 * shown, the callback runs at once: on a non-200 reply, unreadable JSON, a version that is not
 * newer, a missing link for this platform, or no canvas. ShowUpdatePrompt sets the shared overlay
 * field before calling AddLabel, which parents every label to it.
 */
using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace SelvoTec {
public class AutoUpdater : MonoBehaviour {
    private string serverUrl;
    private RectTransform overlay;
    private Action onDone;
    private bool checking;

    public void CheckForUpdate(string server, Action done) {
        serverUrl = server;
        onDone = done;
        // WebGL builds skip the check and continue immediately.
        if (Application.platform == RuntimePlatform.WebGLPlayer) { done?.Invoke(); return; }
        StartCoroutine(CheckVersion());
    }
    IEnumerator CheckVersion() {
        checking = true;
        // Trimming the trailing slash keeps a base ending in '/' from producing '//api/version'.
        var r = new UnityWebRequest(serverUrl.TrimEnd('/') + "/api/version", "GET");
        r.downloadHandler = new DownloadHandlerBuffer();
        // The timeout is in seconds. A timeout or network failure leaves responseCode other than
        // 200, so startup continues.
        r.timeout = 8;
        yield return r.SendWebRequest();
        if (r.responseCode != 200) { r.Dispose(); onDone?.Invoke(); yield break; }
        string version = null, url = null;
        try {
            var v = JObject.Parse(r.downloadHandler.text);
            version = (string)v["version"];
            // System.Version compares component by component, so 1.10.0 is newer than 1.9.2. A
            // missing or malformed version throws into the empty catch and leaves url null, which
            // leads to onDone.
            if (new Version(version) > new Version(Application.version))
                url = Application.platform == RuntimePlatform.Android ? (string)v["android"] : (string)v["windows"];
        } catch { }
        r.Dispose();
        if (!string.IsNullOrEmpty(url))
            ShowUpdatePrompt(version, url);
        else
            onDone?.Invoke();
    }
    void ShowUpdatePrompt(string version, string url) {
        var canvas = FindAnyObjectByType<Canvas>();
        // Without a canvas the prompt cannot be shown, so the flow continues as if no update
        // exists.
        if (!canvas) { onDone?.Invoke(); return; }
        // Anchors of 0 to 1 with zero offsets stretch the overlay over the whole canvas.
        overlay = new GameObject("UpdateOverlay", typeof(RectTransform)).GetComponent<RectTransform>();
        overlay.SetParent(canvas.transform, false);
        overlay.anchorMin = Vector2.zero; overlay.anchorMax = Vector2.one;
        overlay.offsetMin = overlay.offsetMax = Vector2.zero;
        var bg = overlay.gameObject.AddComponent<Image>();
        bg.color = new Color(0.02f, 0.05f, 0.06f, 0.97f);
        var logo = Resources.Load<Texture2D>("Brand/Lorvevan");
        // The logo is optional; if the resource is absent, only the labels and buttons appear.
        if (logo) {
            var go = new GameObject("Logo", typeof(RawImage));
            go.transform.SetParent(overlay, false);
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = rt.pivot = Vector2.one * 0.5f;
            rt.sizeDelta = new Vector2(300, 105); rt.anchoredPosition = new Vector2(0, 140);
            go.GetComponent<RawImage>().texture = logo;
        }
        AddLabel(Lang.Get("UPDATE_AVAILABLE", version), new Vector2(0, 40), 32, new Color(1f, 0.83f, 0.35f));
        AddLabel($"v{Application.version} → v{version}", new Vector2(0, -10), 22, new Color(0.87f, 0.91f, 1f));
        // Update button
        var btnGo = new GameObject("BtnUpdate", typeof(Image));
        btnGo.transform.SetParent(overlay, false);
        var btnRt = btnGo.GetComponent<RectTransform>();
        btnRt.anchorMin = btnRt.anchorMax = btnRt.pivot = Vector2.one * 0.5f;
        btnRt.sizeDelta = new Vector2(400, 70); btnRt.anchoredPosition = new Vector2(0, -80);
        btnGo.GetComponent<Image>().color = new Color(0.94f, 0.56f, 0.18f);
        // The caption is a sibling drawn over the button at the same position, not a child of it.
        // raycastTarget is off, so clicks pass through to the button.
        AddLabel(Lang.Get("BTN_UPDATE"), new Vector2(0, -80), 30, new Color(0.08f, 0.1f, 0.09f));
        var btn = btnGo.AddComponent<Button>();
        // Updating never calls onDone; the app opens the download link and quits.
        btn.onClick.AddListener(() => { Application.OpenURL(url); Application.Quit(); });
        // Skip button
        var skipGo = new GameObject("BtnSkip", typeof(Image));
        skipGo.transform.SetParent(overlay, false);
        var skipRt = skipGo.GetComponent<RectTransform>();
        skipRt.anchorMin = skipRt.anchorMax = skipRt.pivot = Vector2.one * 0.5f;
        skipRt.sizeDelta = new Vector2(400, 50); skipRt.anchoredPosition = new Vector2(0, -165);
        skipGo.GetComponent<Image>().color = new Color(0.06f, 0.24f, 0.23f);
        AddLabel(Lang.Get("UPDATE_SKIP"), new Vector2(0, -165), 22, new Color(0.97f, 0.96f, 1f));
        // Skipping removes the whole overlay and resumes the normal flow through onDone.
        skipGo.AddComponent<Button>().onClick.AddListener(() => { Destroy(overlay.gameObject); onDone?.Invoke(); });
    }
    void AddLabel(string text, Vector2 pos, int size, Color color) {
        var go = new GameObject("Lbl", typeof(Text));
        go.transform.SetParent(overlay, false);
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = rt.anchorMax = rt.pivot = Vector2.one * 0.5f;
        rt.sizeDelta = new Vector2(700, 50); rt.anchoredPosition = pos;
        var t = go.GetComponent<Text>();
        t.text = text; t.fontSize = size; t.color = color;
        // Falls back to Unity's built-in font when the brand font is not in Resources.
        t.font = Resources.Load<Font>("Brand/Inter") ?? Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        t.alignment = TextAnchor.MiddleCenter; t.raycastTarget = false;
    }
}
}
