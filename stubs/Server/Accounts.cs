// A stand-in for the LORVEVAN server, written from the game's callers. This file: /api/account, the
// sign-in of ProfileService (the LORVEVAN device flow, username and password, logout) and profiles.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace LorvevanServer
{
    class Account
    {
        public string Username, Nickname = "", Avatar = "PAN", Gender = "", CustomRules;
        public bool NicknameChanged;
        public byte[] Salt, Hash; // null for an account made by the device flow

        public JObject Profile() => new JObject
        {
            ["username"] = Username, ["nickname"] = Nickname, ["nicknameChanged"] = NicknameChanged,
            ["avatar"] = Avatar, ["gender"] = Gender, ["customRules"] = CustomRules,
        };
    }

    public partial class Server
    {
        const string LoginPage = "https://account.mahjong.example/public/mahjong-login.html";
        static readonly Regex NameRule = new Regex("^[A-Za-z0-9_]{3,24}$");
        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> sessions = new Dictionary<string, string>(); // token -> username
        readonly Dictionary<string, (string secret, string userCode, bool approved)> devices = new Dictionary<string, (string, string, bool)>();

        JObject AccountRequest(JObject q, string token)
        {
            lock (gate)
            {
                switch ((string)q["op"])
                {
                    case "lorvevan-start":
                        string userCode = new string(Enumerable.Range(0, 8).Select(_ => CodeLetters[random.Next(CodeLetters.Length)]).ToArray()).Insert(4, "-");
                        string deviceId = Secret(), deviceSecret = Secret();
                        devices[deviceId] = (deviceSecret, userCode, false);
                        return new JObject
                        {
                            ["verificationUrl"] = LoginPage + "?code=" + userCode, ["userCode"] = userCode,
                            ["deviceId"] = deviceId, ["deviceSecret"] = deviceSecret, ["interval"] = 2, ["expiresIn"] = 300,
                        };
                    case "lorvevan-poll":
                        // The stand-in has no browser page: a device is approved, for a new account, at its first poll.
                        string id = (string)q["deviceId"] ?? "";
                        if (!devices.TryGetValue(id, out var d) || d.secret != (string)q["deviceSecret"]) throw new HttpError(403, "Login perangkat tidak dikenal. Coba masuk lagi.");
                        if (!d.approved) { devices[id] = (d.secret, d.userCode, true); return new JObject { ["pending"] = true }; }
                        devices.Remove(id);
                        string username = "pemain_" + d.userCode.Replace("-", "").ToLowerInvariant();
                        accounts[username] = new Account { Username = username };
                        return SignIn(username);
                    case "register":
                        string name = ((string)q["username"] ?? "").Trim(), password = (string)q["password"] ?? "";
                        if (!NameRule.IsMatch(name)) throw new HttpError(400, "Nama pengguna 3-24 huruf, angka atau underscore.");
                        if (password.Length < 6) throw new HttpError(400, "Kata sandi minimal 6 karakter.");
                        if (accounts.ContainsKey(name)) throw new HttpError(400, "Nama pengguna sudah dipakai.");
                        var salt = RandomNumberGenerator.GetBytes(16);
                        accounts[name] = new Account { Username = name, Salt = salt, Hash = Hash(password, salt), Avatar = AvatarOr((string)q["avatar"], "PAN") };
                        return SignIn(name);
                    case "login":
                        if (!accounts.TryGetValue(((string)q["username"] ?? "").Trim(), out var a) || a.Hash == null
                            || !CryptographicOperations.FixedTimeEquals(a.Hash, Hash((string)q["password"] ?? "", a.Salt)))
                            throw new HttpError(403, "Nama pengguna atau kata sandi salah.");
                        return SignIn(a.Username);
                    case "logout":
                        if (token != null) sessions.Remove(token);
                        return new JObject { ["ok"] = true };
                    case "profile":
                        if (token == null || !sessions.TryGetValue(token, out var user)) throw new HttpError(401, "Sesi berakhir. Silakan masuk lagi.");
                        return new JObject { ["profile"] = ChangeProfile(accounts[user], q) };
                    default:
                        throw new HttpError(400, "Permintaan tidak dikenal.");
                }
            }
        }

        // Reads the profile, or changes what the request carries: avatar, nickname (once), customRules (a JSON text or null).
        JObject ChangeProfile(Account a, JObject q)
        {
            string nickname = ((string)q["nickname"])?.Trim();
            if (nickname != null)
            {
                if (a.NicknameChanged) throw new HttpError(400, "Nickname hanya bisa diganti sekali.");
                if (!NameRule.IsMatch(nickname)) throw new HttpError(400, "Nickname 3-24 huruf, angka atau underscore.");
                if (accounts.Values.Any(o => o != a && string.Equals(o.Nickname, nickname, StringComparison.OrdinalIgnoreCase)))
                    throw new HttpError(400, "Nickname sudah dipakai.");
            }
            var rules = q["customRules"];
            if (rules != null && rules.Type != JTokenType.Null && (rules.Type != JTokenType.String || ((string)rules).Length > 20000))
                throw new HttpError(400, "Aturan tidak valid.");
            if (q["avatar"] != null) a.Avatar = AvatarOr((string)q["avatar"], null) ?? throw new HttpError(400, "Foto profil tidak valid.");
            if (nickname != null) { a.Nickname = nickname; a.NicknameChanged = true; }
            if (rules != null) a.CustomRules = (string)rules;
            return a.Profile();
        }

        JObject SignIn(string username)
        {
            string token = Secret();
            sessions[token] = username;
            return new JObject { ["token"] = token, ["profile"] = accounts[username].Profile() };
        }

        // A portrait's name (PAN, WEN, ...) or a small uploaded picture as a data URL.
        static string AvatarOr(string avatar, string fallback) =>
            avatar != null && (Regex.IsMatch(avatar, "^[A-Za-z0-9_-]{1,32}$") || avatar.StartsWith("data:image/") && avatar.Length <= 250000) ? avatar : fallback;
        static byte[] Hash(string password, byte[] salt) => Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, 10000, HashAlgorithmName.SHA256, 32);
        static string Secret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
    }
}
