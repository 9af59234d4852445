/*
 * Keeps the player's account profile (name, avatar, nickname, gender, session token) in sync
 * between PlayerPrefs, a local PNG and the account server's "/api/account" endpoint. Sign-in can
 * arrive three ways: a username/password or profile request through Call and Request, a
 * device-code flow in LorvevanLogin that opens a browser and polls, or identity JSON pushed in
 * through OnWebIdentity. Every successful path sets Token, copies it to game.AccountToken, reads
 * the profile, saves it through PersistAvatar, and raises Changed. Errors, and some progress
 * notices, go out through Failed. The Busy flag keeps requests from overlapping, and loginRoutine
 * records whether that flag belongs to a browser login that may be restarted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
namespace SelvoTec {
public class ProfileService : MonoBehaviour {
    /// <summary>
    /// Sibling component on the same GameObject, resolved in Awake; the code uses it for State,
    /// ServerUrl, BaseUrl and AccountToken.
    /// </summary>
    GameService game;
    /// <summary>
    /// Set only while a browser login coroutine owns Busy; Call clears it so a running Request is
    /// never stopped by a new login attempt.
    /// </summary>
    Coroutine loginRoutine;
    /// <summary>
    /// Window that was in front when the login popup opened, restored later by FocusGameWindow; it
    /// stays IntPtr.Zero on non-Windows paths.
    /// </summary>
    IntPtr gameWindow;
    Process loginProcess;

[DllImport("user32.dll")] static extern IntPtr GetForegroundWindow();
[DllImport("user32.dll")] static extern bool SetForegroundWindow(IntPtr hWnd);
[DllImport("user32.dll")] static extern bool ShowWindow(IntPtr hWnd, int cmd);

    public bool NicknameChanged { get; private set; }
    public string Username { get; private set; } = "Pemain";
    public string Avatar { get; private set; } = "PAN";
    public string Token { get; private set; }
    public string Gender { get; private set; } = "";
    public string Nickname { get; private set; } = "";
    public bool SignedIn => !string.IsNullOrEmpty(Token);
    public bool Busy { get; private set; }
    /// <summary>
    /// Decoded data-URI avatars keyed by the full string, so each distinct image is decoded once;
    /// OnDestroy releases them.
    /// </summary>
    Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
    public string LoginCode { get; private set; } = "";
    public event Action Changed;
    public event Action<string> Failed;
    /// <summary>
    /// A stored avatar of "CUSTOM" means the image lives in profile.png, so it is rebuilt into a
    /// data URI that Texture can decode.
    /// </summary>
    void Awake() {
        game = GetComponent<GameService>();
        Username = PlayerPrefs.GetString("lorvevan-profile-name", "Pemain");
        Avatar = PlayerPrefs.GetString("lorvevan-profile-avatar", "PAN");
        string uploaded = Path.Combine(Application.persistentDataPath, "profile.png");
        if (Avatar == "CUSTOM" && File.Exists(uploaded))
            Avatar = "data:image/png;base64," + Convert.ToBase64String(File.ReadAllBytes(uploaded));
        // A saved token is trusted only provisionally; ValidateSavedSession confirms it or wipes
        // it.
        string saved = PlayerPrefs.GetString("lorvevan-session", "");
        if (!string.IsNullOrEmpty(saved)) {
            Token = saved;
            StartCoroutine(ValidateSavedSession());
        }
    }
    void Start() { WebPlatform.Ready(); }
    /// <summary>
    /// The token is assigned before ReadProfile, so a missing "profile" or an empty token throws
    /// into the catch, and only the generic retry message is raised.
    /// </summary>
    public void OnWebIdentity(string json) {
        try {
            var data = JObject.Parse(json);
            Token = (string)data["token"];
            ReadProfile(data["profile"]);
            if (string.IsNullOrEmpty(Token)) throw new Exception("Login belum selesai.");
            game.AccountToken = Token;
            PersistAvatar();
            LoadCustomRules(data["profile"]);
            Busy = false;
            Changed?.Invoke();
        } catch (Exception) { Failed?.Invoke("Login belum selesai. Silakan coba kembali."); }
    }
    public void OnWebError(string message) { Busy = false; Failed?.Invoke(message); }
    public void OnWebPhoto(string image) { SelectAvatar(image); }
    /// <summary>
    /// Refused while a game is running (game.State not null); the current Avatar is sent along so a
    /// new account starts with it.
    /// </summary>
    public void Authenticate(bool register, string username, string password) {
        if (game.State != null) { Failed?.Invoke("Kembali ke menu sebelum masuk akun."); return; }
        Call(new JObject {
            ["op"] = register ? "register" : "login",
            ["username"] = username,
            ["password"] = password,
            ["avatar"] = Avatar });
    }
    public void BeginLorvevanLogin() { BeginSocialLogin("auto"); }
    /// <summary>
    /// If Busy comes from a browser login, that login is stopped and restarted; if it comes from a
    /// Call request (loginRoutine null), the click is ignored.
    /// </summary>
    public void BeginSocialLogin(string provider) {
        if (Busy) {
            if (loginRoutine == null) return;
            StopCoroutine(loginRoutine);
            Busy = false;
        }
        if (game.State != null) { Failed?.Invoke("Kembali ke menu sebelum masuk."); return; }
        loginRoutine = StartCoroutine(LorvevanLogin(false, provider));
    }
    public void BeginLorvevanRegistration() {
        if (Busy) {
            if (loginRoutine == null) return;
            StopCoroutine(loginRoutine);
            Busy = false;
        }
        if (game.State != null) { Failed?.Invoke("Kembali ke menu sebelum daftar."); return; }
        loginRoutine = StartCoroutine(LorvevanLogin(true, "auto"));
    }
    /// <summary>
    /// Device-code flow: ask the server for a verification URL and code, open it for the user, then
    /// poll every two seconds for up to 300 seconds until the server returns a token.
    /// </summary>
    IEnumerator LorvevanLogin(bool register, string provider) {
        Busy = true; LoginCode = ""; JObject started = null;
        using (var start = LorvevanRequest(new JObject { ["op"] = "lorvevan-start" })) {
            yield return start.SendWebRequest();
            try {
                if (start.responseCode != 200) throw new Exception("Server login LORVEVAN belum tersedia.");
                started = JObject.Parse(start.downloadHandler.text);
                var url = new Uri((string)started["verificationUrl"]);
                // The verification URL is accepted only with the expected https scheme, host and
                // path, so the server response cannot send the user to some other page.
                if (url.Scheme != "https" || url.Host != "account.mahjong.example" ||
                    url.AbsolutePath != "/public/mahjong-login.html")
                    throw new Exception("Alamat login LORVEVAN tidak valid.");
                LoginCode = (string)started["userCode"];
                // Registration and an allowed provider are added as extra query parameters; any
                // other provider value, such as "auto", adds nothing.
                OpenLoginPanel(url.AbsoluteUri + (register ? "&register=1" : "") + ((provider == "google" || provider == "facebook") ? "&provider=" + provider : ""));
            } catch (Exception problem) {
                Busy = false;
                Failed?.Invoke(problem.Message);
            }
        }
        // Busy was cleared by the catch above, so the start step failed and no polling happens.
        if (!Busy) yield break;
        // Failed also carries this instruction text, so listeners show it even though nothing has
        // failed yet.
        Failed?.Invoke("Selesaikan login di browser. Game akan terhubung otomatis.");
        // Real time is used so a paused or scaled Time.timeScale does not stretch the limit. With
        // 2 s waits plus up to 12 s per request, this allows at most about 150 polls.
        float timeout = Time.realtimeSinceStartup + 300f;
        while (Time.realtimeSinceStartup < timeout) {
            yield return new WaitForSecondsRealtime(2f);
            // Busy may be cleared between polls by OnWebError, OnAuthPanelUnavailable or a
            // restart, which ends this loop.
            if (!Busy) yield break;
            using (var poll = LorvevanRequest(new JObject {
                ["op"] = "lorvevan-poll",
                ["deviceId"] = started["deviceId"],
                ["deviceSecret"] = started["deviceSecret"] })) {
                yield return poll.SendWebRequest();
                // No response or a 5xx is treated as temporary and retried on the next tick
                // instead of failing the login.
                if (poll.responseCode == 0 || poll.responseCode >= 500) continue;
                try {
                    var json = JObject.Parse(poll.downloadHandler.text);
                    if (json["error"] != null) throw new Exception((string)json["error"]);
                    // Still waiting for the user: continue skips the rest and goes to the next
                    // two-second wait.
                    if ((bool?)json["pending"] == true) continue;
                    Token = (string)json["token"];
                    ReadProfile(json["profile"]);
                    if (string.IsNullOrEmpty(Token)) throw new Exception("Sesi game tidak valid.");
                    game.AccountToken = Token;
                    PersistAvatar();
                    LoadCustomRules(json["profile"]);
                    Busy = false;
                    LoginCode = "";
                    IosPlatform.CloseLogin();
                    FocusGameWindow();
                    Changed?.Invoke();
                } catch (Exception problem) {
                    Busy = false;
                    Failed?.Invoke(problem.Message);
                }
            }
            if (!Busy) yield break;
        }
        // Reached only when the 300 s limit passes with Busy still set; the popup is closed and
        // the game window is brought back.
        Busy = false;
        LoginCode = "";
        IosPlatform.CloseLogin();
        FocusGameWindow();
        Failed?.Invoke("Waktu login habis. Tekan Masuk dengan LORVEVAN lagi.");
    }
    public void OnAuthPanelUnavailable(string unused) {
        Busy = false;
        Failed?.Invoke("Panel login tidak dapat dibuka. Tutup panel lain lalu coba masuk kembali.");
    }
    /// <summary>
    /// On Windows player or editor a separate browser window is launched so it can be closed on
    /// success; other platforms hand the URL to the system.
    /// </summary>
    void OpenLoginPanel(string url) {
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor) OpenLoginPopup(url);
        else Application.OpenURL(url);
    }
    /// <summary>
    /// The foreground window is captured first so FocusGameWindow can return to it. Two fixed
    /// browser install paths are each checked under both Program Files folders, and the first one
    /// found wins.
    /// </summary>
    void OpenLoginPopup(string url) {
        gameWindow = GetForegroundWindow();
        string edge = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
            "Microsoft", "Edge", "Application", "msedge.exe");
        if (!File.Exists(edge))
            edge = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                "Microsoft", "Edge", "Application", "msedge.exe");
        string chrome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            "Google", "Chrome", "Application", "chrome.exe");
        if (!File.Exists(chrome))
            chrome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                "Google", "Chrome", "Application", "chrome.exe");
        string browser = File.Exists(edge) ? edge : (File.Exists(chrome) ? chrome : null);
        if (browser != null) {
            try {
                // Opens the page in a 500x750 app-mode window at 100,100; if the launch throws,
                // the system URL handler is used instead.
                loginProcess = Process.Start(browser, "--app=\"" + url + "\" --window-size=500,750 --window-position=100,100");
            } catch { Application.OpenURL(url); }
        } else {
            Application.OpenURL(url);
        }
    }
    void FocusGameWindow() {
        if (gameWindow != IntPtr.Zero) {
            // 9 is the Win32 restore command, which brings back a minimized game window before it
            // is focused.
            ShowWindow(gameWindow, 9);
            SetForegroundWindow(gameWindow);
        }
        if (loginProcess != null) {
            // The popup may already be closed by the user; errors from HasExited or Kill are
            // ignored so cleanup still disposes the handle.
            try { if (!loginProcess.HasExited) loginProcess.Kill(); } catch { }
            loginProcess.Dispose();
            loginProcess = null;
        }
    }
    /// <summary>
    /// Builds an unauthenticated JSON POST with a 12 s timeout for the device-code calls; the
    /// caller owns and disposes it.
    /// </summary>
    UnityWebRequest LorvevanRequest(JObject body) {
        var request = new UnityWebRequest(game.BaseUrl + "/api/account", "POST") {
            uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(body.ToString())),
            downloadHandler = new DownloadHandlerBuffer() };
        request.SetRequestHeader("Content-Type", "application/json");
        request.timeout = 12;
        return request;
    }
    /// <summary>
    /// When signed in, the avatar change goes to the server and is applied only when the response's
    /// profile comes back; offline it is applied and saved right away.
    /// </summary>
    public void SelectAvatar(string avatar) {
        if (SignedIn) {
            Call(new JObject { ["op"] = "profile", ["avatar"] = avatar });
            return;
        }
        Avatar = avatar;
        PersistAvatar();
        Changed?.Invoke();
    }
    /// <summary>
    /// Sends the locally saved rules JSON to the profile without any UI feedback; an empty value is
    /// sent as JSON null.
    /// </summary>
    public void SaveRulesToProfile() {
        if (!SignedIn) return;
        string json = PlayerPrefs.GetString("lorvevan-custom-rules", "");
        StartCoroutine(SilentSave(new JObject { ["op"] = "profile", ["customRules"] = string.IsNullOrEmpty(json) ? null : json }));
    }
    /// <summary>
    /// Sends the request without setting Busy and ignores the response, so it can run alongside
    /// other requests.
    /// </summary>
    IEnumerator SilentSave(JObject q) {
        using (var r = new UnityWebRequest(game.BaseUrl + "/api/account", "POST")) {
            r.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(q.ToString()));
            r.downloadHandler = new DownloadHandlerBuffer();
            r.SetRequestHeader("Content-Type", "application/json");
            if (SignedIn) r.SetRequestHeader("X-Lorvevan-Session", Token);
            r.timeout = 10;
            yield return r.SendWebRequest();
        }
    }
    public void Logout() { Call(new JObject { ["op"] = "logout" }); }
    /// <summary>
    /// Built-in avatars are names under Resources/Portraits and fall back to PAN. Data URIs are
    /// decoded from the text after the first comma; decode or image-load failures also return PAN
    /// and are not cached.
    /// </summary>
    public Texture2D Texture(string avatar = null) {
        string value = avatar ?? Avatar;
        if (value == null) return Resources.Load<Texture2D>("Portraits/PAN");
        if (!value.StartsWith("data:")) return Resources.Load<Texture2D>("Portraits/" + value) ?? Resources.Load<Texture2D>("Portraits/PAN");
        if (textures.TryGetValue(value, out var texture)) return texture;
        try {
            var bytes = Convert.FromBase64String(value.Substring(value.IndexOf(',') + 1));
            texture = new Texture2D(2, 2);
            if (!texture.LoadImage(bytes)) { Destroy(texture); return Resources.Load<Texture2D>("Portraits/PAN"); }
            textures[value] = texture;
            return texture;
        } catch { return Resources.Load<Texture2D>("Portraits/PAN"); }
    }
    /// <summary>
    /// PhotoPicker.Choose can return an empty path, which is treated as cancel; Busy blocks picking
    /// while a request runs.
    /// </summary>
    public void PickPhoto() {
        if (Busy) return;
        string path = PhotoPicker.Choose();
        if (!string.IsNullOrEmpty(path)) OnPhotoSelected(path);
    }
    public void OnPhotoSelected(string path) {
        try {
            if (path.StartsWith("ERROR:")) {
                Failed?.Invoke("Foto tidak dapat dibuka. Pilih gambar JPG atau PNG.");
                return;
            }
            // 15728640 bytes is 15 × 1024 × 1024, matching the 15 MB message; the size is checked
            // before the file is read.
            if (new FileInfo(path).Length > 15728640) throw new Exception("Foto maksimal 15 MB.");
            var bytes = File.ReadAllBytes(path);
            var source = new Texture2D(2, 2);
            if (!source.LoadImage(bytes)) {
                Destroy(source);
                throw new Exception("Gunakan foto JPG atau PNG.");
            }
            if (source.width > 8192 || source.height > 8192) {
                Destroy(source);
                throw new Exception("Resolusi foto terlalu besar.");
            }
            var small = new Texture2D(128, 128, TextureFormat.RGBA32, false);
            // Takes the centered square crop. For 1920x1080, size = 1080, x = 420, y = 0, so the
            // first column samples u = (420 + 0.5 × 1080/128) / 1920 ≈ 0.221.
            float size = Mathf.Min(source.width, source.height), x = (source.width - size) / 2, y = (source.height - size) / 2;
            for (int py = 0; py < 128; py++)
                for (int px = 0; px < 128; px++) {
                    Color c = source.GetPixelBilinear((x + (px + .5f) * size / 128) / source.width,
                        (y + (py + .5f) * size / 128) / source.height);
                    // Makes everything outside a circle of radius 63 transparent. Pixel (0,0) is
                    // about 89.8 from the center and is cleared, while (63,63) is about 0.7 away
                    // and is kept.
                    if (Vector2.Distance(new Vector2(px, py), new Vector2(63.5f, 63.5f)) > 63) c.a = 0;
                    small.SetPixel(px, py, c);
                }
            small.Apply();
            var png = small.EncodeToPNG();
            Destroy(source);
            Destroy(small);
            // The encoded PNG must stay under 130000 bytes before it becomes a data URI and is
            // sent or saved.
            if (png.Length > 130000) throw new Exception("Foto terlalu detail. Pilih foto dengan latar lebih sederhana.");
            SelectAvatar("data:image/png;base64," + Convert.ToBase64String(png));
        } catch (Exception problem) { Failed?.Invoke(problem.Message); }
    }
    /// <summary>
    /// An empty token removes the saved key instead of storing an empty string, so Awake will not
    /// start a validation.
    /// </summary>
    void PersistSession() {
        if (!string.IsNullOrEmpty(Token)) PlayerPrefs.SetString("lorvevan-session", Token);
        else PlayerPrefs.DeleteKey("lorvevan-session");
        PlayerPrefs.Save();
    }
    IEnumerator ValidateSavedSession() {
        // Waits one frame before using game and Token, so this runs after the same frame's Awake
        // and Start calls.
        yield return null;
        if (game == null || string.IsNullOrEmpty(Token)) yield break;
        game.AccountToken = Token;
        using (var req = new UnityWebRequest(game.BaseUrl + "/api/account", "POST")) {
            var q = new JObject { ["op"] = "profile" };
            req.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(q.ToString()));
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type", "application/json");
            req.SetRequestHeader("X-Lorvevan-Session", Token);
            req.timeout = 10;
            yield return req.SendWebRequest();
            if (req.responseCode == 0 || req.responseCode >= 500) yield break; // server unreachable or failing: the session stays
            // Semua nilai profil hanya dianggap benar setelah disahkan server lewat sesi token.
            if (req.responseCode == 200) {
                try {
                    var json = JObject.Parse(req.downloadHandler.text);
                    if (json["error"] == null && json["profile"] != null) {
                        ReadProfile(json["profile"]);
                        PersistAvatar();
                        LoadCustomRules(json["profile"]);
                        Changed?.Invoke();
                        yield break;
                    }
                } catch { }
            }
            // Any non-5xx rejection, or a body without a profile, ends the session locally and in
            // PlayerPrefs.
            Token = null;
            game.AccountToken = null;
            PlayerPrefs.DeleteKey("lorvevan-session");
            PlayerPrefs.Save();
            Changed?.Invoke();
        }
    }
    /// <summary>
    /// Custom images are written to profile.png and marked "CUSTOM" instead of storing the long
    /// data URI. This is also where the session token gets saved, through PersistSession.
    /// </summary>
    void PersistAvatar() {
        if (Avatar.StartsWith("data:")) {
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "profile.png"), Convert.FromBase64String(Avatar.Substring(Avatar.IndexOf(',') + 1)));
            PlayerPrefs.SetString("lorvevan-profile-avatar", "CUSTOM");
        }
        else PlayerPrefs.SetString("lorvevan-profile-avatar", Avatar);
        PlayerPrefs.SetString("lorvevan-profile-name", Username);
        PersistSession();
    }
    /// <summary>
    /// Requests are dropped while Busy. A ServerUrl that is missing, relative, or not http(s) is
    /// reported before any request starts.
    /// </summary>
    void Call(JObject q) {
        if (Busy) return;
        loginRoutine = null;
        if (!Uri.TryCreate(game.ServerUrl, UriKind.Absolute, out var uri) || (uri.Scheme != "https" && uri.Scheme != "http")) {
            Failed?.Invoke("Server akun belum terhubung. Atur alamat server lewat tombol ONLINE. Anda tetap bisa latihan offline dan memilih DP.");
            return;
        }
        StartCoroutine(Request(q));
    }
    /// <summary>
    /// Shared request path for login, register, profile and logout. It sends the session header
    /// when signed in and applies the returned token and profile.
    /// </summary>
    IEnumerator Request(JObject q) {
        Busy = true;
        using (var req = new UnityWebRequest(game.BaseUrl + "/api/account", "POST")) {
            req.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(q.ToString()));
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type", "application/json");
            if (SignedIn) req.SetRequestHeader("X-Lorvevan-Session", Token);
            req.timeout = 15;
            yield return req.SendWebRequest();
            try {
                if (req.responseCode == 0) throw new Exception("Server akun belum dapat dihubungi.");
                // Token lama ditolak server: bersihkan state login di client.
                if (req.responseCode == 401) { Token = null; game.AccountToken = null; Changed?.Invoke(); }
                var json = JObject.Parse(req.downloadHandler.text);
                if (json["error"] != null) throw new Exception((string)json["error"]);
                if ((string)q["op"] == "logout") {
                    Token = null;
                    game.AccountToken = null;
                    PlayerPrefs.DeleteKey("lorvevan-session");
                    PlayerPrefs.Save();
                } else {
                    // Profile-only responses may omit token; the current Token is then kept.
                    if (json["token"] != null) Token = (string)json["token"];
                    ReadProfile(json["profile"]);
                    game.AccountToken = Token;
                    PersistAvatar();
                    LoadCustomRules(json["profile"]);
                }
                Busy = false;
                Changed?.Invoke();
            } catch (Exception problem) { Busy = false; Failed?.Invoke(problem.Message); }
        }
        // Clears Busy even if an exception escaped the catch path, so later calls are not blocked.
        Busy = false;
    }
    /// <summary>
    /// Missing fields get defaults: "Pemain", "PAN", empty strings and false.
    /// </summary>
    void ReadProfile(JToken p) {
        Username = (string)p["username"] ?? "Pemain";
        Avatar = (string)p["avatar"] ?? "PAN";
        Gender = (string)p["gender"] ?? "";
        Nickname = (string)p["nickname"] ?? "";
        NicknameChanged = (bool?)p["nicknameChanged"] ?? false;
    }
    public void SetNickname(string nick) {
        if (!SignedIn) return;
        Call(new JObject { ["op"] = "profile", ["nickname"] = nick });
    }
    /// <summary>
    /// Only a non-empty string replaces the local rules. A null or non-string value leaves them
    /// unchanged, so the server cannot wipe them from here.
    /// </summary>
    void LoadCustomRules(JToken profile) {
        if (profile == null) return;
        var rules = profile["customRules"];
        if (rules != null && rules.Type == JTokenType.String) {
            var str = (string)rules;
            if (!string.IsNullOrEmpty(str)) {
                PlayerPrefs.SetString("lorvevan-custom-rules", str);
                PlayerPrefs.Save();
                LorvevanRuleConfig.Reload();
            }
        }
    }
    void OnDestroy() { foreach (var texture in textures.Values) Destroy(texture); }
}
}
