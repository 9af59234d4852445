/*
 * Plays one looping music clip from Resources and keeps its volume and mute state in PlayerPrefs
 * across runs. TileVoice, separately, loads a tile's voice clip by face code and spells out its
 * spoken name.
 */
using UnityEngine;

namespace SelvoTec
{
    /// <summary>Background music: loops Audio/MahjongGarden; volume and mute persist.</summary>
    public class MusicPlayer : MonoBehaviour
    {
        private AudioSource source;
        public float Volume => source.volume;
        public bool Muted => source.mute;

        private void Awake()
        {
            source = gameObject.AddComponent<AudioSource>();
            source.clip = Resources.Load<AudioClip>("Audio/MahjongGarden");
            source.loop = true;
            // Saved values are read only here; a volume of .6, unmuted, applies until SetVolume or
            // Toggle stores one.
            source.volume = PlayerPrefs.GetFloat("lorvevan-music-volume", .6f);
            source.mute = PlayerPrefs.GetInt("lorvevan-music-muted", 0) == 1;
            if (source.clip) { source.Play(); }
        }

        public void SetVolume(float volume)
        {
            // Clamped before saving, so 1.4 is stored as 1 and -0.2 as 0.
            source.volume = Mathf.Clamp01(volume);
            PlayerPrefs.SetFloat("lorvevan-music-volume", source.volume);
            PlayerPrefs.Save();
        }

        public void Toggle()
        {
            source.mute = !source.mute;
            PlayerPrefs.SetInt("lorvevan-music-muted", source.mute ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    /// <summary>The call of a discarded tile: its voice clip and its spoken name.</summary>
    public static class TileVoice
    {
        public static AudioClip GetClip(string face) => Resources.Load<AudioClip>("Audio/Tiles/" + face);

        public static string GetName(string face)
        {
            // A digit then a suit letter: "3m" gives "3 KARAKTER", "7p" gives "7 BULAT", and any
            // other letter, as in "5s", gives BAMBU.
            if (face.Length == 2 && char.IsDigit(face[0]))
            {
                return face[0] + (face[1] == 'm' ? " KARAKTER" : face[1] == 'p' ? " BULAT" : " BAMBU");
            }
            switch (face)
            {
                case "E": return "TIMUR";
                case "S": return "SELATAN";
                case "W": return "BARAT";
                case "N": return "UTARA";
                case "C": return "NAGA MERAH";
                case "F": return "NAGA HIJAU";
                case "P": return "NAGA PUTIH";
                // Unlisted faces come back upper-cased; a null face throws at the Length check.
                default: return face.ToUpperInvariant();
            }
        }
    }
}
