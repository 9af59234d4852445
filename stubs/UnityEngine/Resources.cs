// Stand-in for Unity's Resources and audio: written from the game's callers. Assets load from the
// Resources folder beside the game (as the build copies src/Assets/Resources); null when there is no file.
// A .prefab placeholder loads as one cube renderer (sized by its m_LocalScale, if it gives one). Audio is not played: sources keep their state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly Dictionary<Type, string[]> kinds = new Dictionary<Type, string[]>
        {
            [typeof(TextAsset)] = new[] { ".txt", ".json", ".bytes" },
            [typeof(Texture2D)] = new[] { ".png", ".jpg", ".jpeg" },
            [typeof(GameObject)] = new[] { ".prefab" },
            [typeof(AudioClip)] = new[] { ".wav", ".ogg", ".mp3" },
            [typeof(Font)] = new[] { ".ttf", ".otf" },
        };
        public static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            // Only the five listed asset types load here, and any other type gives null, unlike
            // Unity, where Load can return any asset kind, such as a Material.
            if (!kinds.TryGetValue(typeof(T), out var endings)) return null;
            lock (loaded)
            {
                if (loaded.TryGetValue(typeof(T).Name + ":" + path, out var cached)) return (T)cached;
                var file = endings.Select(e => Path.Combine(Folder, path + e)).FirstOrDefault(File.Exists);
                if (file == null) return null;
                Object asset;
                string name = Path.GetFileName(path);
                if (typeof(T) == typeof(TextAsset)) asset = new TextAsset(File.ReadAllBytes(file));
                else if (typeof(T) == typeof(Texture2D))
                {
                    var texture = new Texture2D(2, 2);
                    if (!texture.LoadImage(File.ReadAllBytes(file))) return null;
                    asset = texture;
                }
                else if (typeof(T) == typeof(GameObject))
                {
                    // A placeholder model: one cube, sized by the m_LocalScale its file may give.
                    var model = new GameObject(name, true);
                    var box = new GameObject(name, true);
                    box.AddComponent<MeshRenderer>();
                    box.transform.SetParent(model.transform, false);
                    var scale = Regex.Match(File.ReadAllText(file), @"m_LocalScale:\s*\{x:\s*([-\d.]+),\s*y:\s*([-\d.]+),\s*z:\s*([-\d.]+)\}");
                    if (scale.Success)
                        box.transform.localScale = new Vector3(Number(scale.Groups[1].Value), Number(scale.Groups[2].Value), Number(scale.Groups[3].Value));
                    asset = model;
                }
                else if (typeof(T) == typeof(AudioClip)) asset = new AudioClip();
                else asset = new Font();
                asset.name = name;
                return (T)(loaded[typeof(T).Name + ":" + path] = asset);
            }
        }
        static float Number(string text) => float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
        /// <summary>
        /// This gives a new, empty object named after the path, unlike Unity, which returns the
        /// engine's built-in asset.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object, new() =>
            new T { name = Path.GetFileNameWithoutExtension(path) };
        internal static void Reset() { lock (loaded) loaded.Clear(); }
    }

    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public sealed class AudioClip : Object
    {
        internal float[] data = new float[0];
        internal int channels = 1, frequency = 44100;
        public float length => data.Length / (float)Math.Max(1, channels * frequency);
        /// <summary>
        /// This always reports Loaded, unlike Unity, which reports the clip's real loading state.
        /// </summary>
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, data = new float[lengthSamples * channels], channels = channels, frequency = frequency };
        public bool SetData(float[] samples, int offsetSamples)
        {
            Array.Copy(samples, 0, data, offsetSamples * channels, Math.Min(samples.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        float startedAt = -1;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public float time { get; set; }
        public bool isPlaying => startedAt >= 0 && clip && (loop || Time.realtimeSinceStartup - startedAt < clip.length - time);
        public void Play() { startedAt = Time.realtimeSinceStartup; }
        public void Stop() { startedAt = -1; }
        public void PlayOneShot(AudioClip one, float volumeScale = 1) { }
        /// <summary>The samples that would be playing now.</summary>
        public void GetOutputData(float[] samples, int channel)
        {
            Array.Clear(samples, 0, samples.Length);
            if (!isPlaying || mute || clip.data.Length == 0) return;
            int at = (int)((Time.realtimeSinceStartup - startedAt + time) * clip.frequency) * clip.channels + channel;
            for (int i = 0; i < samples.Length; i++) samples[i] = clip.data[(at + i * clip.channels) % clip.data.Length] * volume * AudioListener.volume;
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1;
        public static bool pause { get; set; }
    }
}
