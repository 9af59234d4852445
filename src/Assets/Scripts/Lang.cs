// Interface texts in Indonesian (default), English and Chinese; the choice persists in PlayerPrefs.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvoTec
{
    /// <summary>
    /// Static holder for three parallel text tables keyed by the same string keys, with one shared
    /// current-language code. Every lookup goes through Get, which reads Current, so the first text
    /// request anywhere also loads the saved choice from PlayerPrefs. A key is looked up in the
    /// current table, then in the Indonesian table, and finally the key itself is returned, so a
    /// missing translation never throws. Switching with Set affects every later Get call and
    /// property read at once, because no text is cached here.
    /// </summary>
    public static class Lang
    {
        /// <summary>
        /// PlayerPrefs entry that stores the chosen language code between runs. Renaming it means
        /// the next Init finds nothing under the new name and every player falls back to Default
        /// until they choose again.
        /// </summary>
        private const string PrefsKey = "lorvevan-lang";
        /// <summary>
        /// Fallback language code used by Init, Set and Get. It must stay a key of Tables because
        /// Get indexes Tables[Current] directly. A code missing from Tables would raise
        /// KeyNotFoundException on the first text request.
        /// </summary>
        private const string Default = "id";
        /// <summary>
        /// False until Init or Set runs. The Current getter checks it, so the stored choice is read
        /// from PlayerPrefs lazily, on the first read of Current, and not again after that.
        /// </summary>
        private static bool loaded;
        /// <summary>
        /// Starts as Default so it always names a valid table, even before Init has read the saved
        /// choice.
        /// </summary>
        private static string current = Default;

        /// <summary>
        /// Indonesian texts, which also serve as the fallback for every other language. A new key
        /// must be added here at least; otherwise a language that lacks it makes Get return the
        /// bare key. Keys are compared with the default ordinal, case-sensitive string comparer, so
        /// RULE_chicken and RULED_chicken are separate entries. A duplicate key makes the
        /// collection initializer's Add throw while the class is initialized. That failure surfaces
        /// as a TypeInitializationException and makes the whole class unusable.
        /// </summary>
        private static readonly Dictionary<string, string> Id = new Dictionary<string, string>
        {
            // Title and main menu
            { "MAHJONG", "MAHJONG" },
            { "TAGLINE", "Satu meja. Tiga rival. Giliran kamu." },
            { "SELECT_MODE", "PILIH CARA BERMAIN" },
            { "BTN_START", "MULAI BERMAIN" },
            { "BTN_PLAY_AI", "MAIN DENGAN AI" },
            { "BTN_ONLINE", "MAIN ONLINE" },
            { "BTN_TUTORIAL", "LATIHAN MAIN" },
            { "BTN_DEALING", "LATIHAN BAGI TILE" },
            { "BTN_OPTIONS", "PENGATURAN" },
            { "MENU_BATTLE", "TANDING LAWAN AI" },
            { "MENU_ONLINE", "MEJA ONLINE" },
            { "MENU_TRAINING", "LATIHAN" },
            { "MENU_SETTINGS", "PENGATURAN" },
            { "MENU_DESC_BATTLE", "Duduk semeja dengan PAN, WEN, dan YUNG. Pilih mode, lalu main satu pertandingan penuh melawan AI." },
            { "MENU_DESC_ONLINE", "Buat meja privat untuk teman atau gabung ke meja publik. Masuk dengan akun LORVEVAN." },
            { "MENU_DESC_TRAINING", "Pelajari pembagian tile, atau ikuti latihan terpandu: buang tile, PONG, CHOW, sampai HU." },
            { "MENU_DESC_SETTINGS", "Bahasa, profil, musik, kamera, serta mode dan kesulitan permainan." },
            // Common buttons
            { "BTN_BACK", "KEMBALI" },
            { "BTN_DONE", "LANJUT" },
            { "BTN_CLOSE", "TUTUP" },
            { "BTN_NEXT", "BABAK BERIKUTNYA" },
            { "BTN_STAY", "TETAP BERMAIN" },
            { "BTN_LEAVE", "TINGGALKAN MEJA" },
            { "BTN_END_MATCH", "AKHIRI PERTANDINGAN" },
            // Settings
            { "BTN_SETTINGS", "PENGATURAN" },
            { "LANG_LABEL", "BAHASA · LANGUAGE" },
            { "BTN_PROFILE", "PROFIL PEMAIN" },
            { "BTN_AUDIO", "MUSIK & SUARA" },
            { "BTN_DISPLAY", "LAYAR PENUH / JENDELA" },
            { "BTN_MODE", "MODE & KESULITAN" },
            { "CAMERA", "KAMERA" },
            { "CAM_UP", "NAIK" },
            { "CAM_DOWN", "TURUN" },
            { "CAM_TILT_UP", "DONGAK" },
            { "CAM_TILT_DOWN", "TUNDUK" },
            { "CAM_RESET", "RESET" },
            // Audio
            { "AUDIO_TITLE", "MUSIK & SUARA" },
            { "AUDIO_VOLUME", "VOLUME MUSIK" },
            { "AUDIO_MUTE", "MATIKAN MUSIK" },
            { "AUDIO_UNMUTE", "NYALAKAN MUSIK" },
            { "SFX_ON", "EFEK SUARA: NYALA" },
            { "SFX_OFF", "EFEK SUARA: MATI" },
            { "VOICE_ON", "SUARA PANGGILAN: NYALA" },
            { "VOICE_OFF", "SUARA PANGGILAN: MATI" },
            { "VOICE_PONG", "PONG!" },
            { "VOICE_KONG", "KONG!" },
            { "VOICE_HU", "HU!" },
            // Match options
            { "MATCH_TITLE", "MODE & KESULITAN" },
            { "MATCH_MODE", "MODE PERMAINAN" },
            { "MODE_CHICKEN_BTN", "CHICKEN" },
            { "MODE_HOUSE_BTN", "MIN POIN" },
            { "MODE_JOKER_BTN", "JOKER" },
            { "MIN_FAN_SELECT", "Poin minimum untuk HU:" },
            { "MATCH_TEMPO", "KESULITAN & TEMPO" },
            { "TEMPO_EASY", "PEMULA" },
            { "TEMPO_NORMAL", "STANDAR" },
            { "TEMPO_HARD", "AHLI" },
            { "MATCH_DESC", "CHICKEN: cukup tangan lengkap. MIN POIN: capai poin minimum sebelum HU. JOKER: seperti MIN POIN, plus satu tile diundi jadi joker." },
            // Custom rules
            { "RULE_TITLE", "ATURAN KUSTOM" },
            { "RULE_HANDS", "POLA TANGAN" },
            { "RULE_BONUS", "POIN BONUS" },
            { "RULE_PTS", "poin" },
            { "RULE_PER_FLOWER", "+1 per bunga" },
            { "RULE_chicken", "Chicken Hand" },
            { "RULE_ping", "Ping Hu" },
            { "RULE_pungs", "All Pongs" },
            { "RULE_half", "Half Flush" },
            { "RULE_pairs", "Seven Pairs" },
            { "RULE_littleDragons", "Little 3 Dragons" },
            { "RULE_full", "Full Flush" },
            { "RULE_bigDragons", "Big 3 Dragons" },
            { "RULE_mixed", "Mixed Terminals" },
            { "RULE_honours", "All Honours" },
            { "RULE_kongs", "Four Kongs" },
            { "RULE_smallWinds", "Small 4 Winds" },
            { "RULE_bigWinds", "Big 4 Winds" },
            { "RULE_orphans", "13 Orphans" },
            { "RULE_gates", "Nine Gates" },
            { "RULE_heaven", "Tian Hu" },
            { "RULE_earth", "Di Hu" },
            { "RULE_dragon", "PONG Naga" },
            { "RULE_chemo", "Che Mo" },
            { "RULE_concealed", "Tangan Tertutup" },
            { "RULE_noFlower", "Tanpa Bunga" },
            { "RULE_seatFlower", "Bunga Kursi" },
            { "RULED_chicken", "Tangan lengkap biasa tanpa pola khusus: 4 kombinasi + 1 pasangan." },
            { "RULED_ping", "Empat CHOW (urutan) + 1 pasangan, tanpa PONG atau KONG." },
            { "RULED_pungs", "Empat PONG/KONG + 1 pasangan, tanpa CHOW." },
            { "RULED_half", "Satu jenis angka saja (karakter, lingkaran, atau bambu) ditambah angin/naga." },
            { "RULED_pairs", "Tujuh pasangan, tanpa kombinasi terbuka." },
            { "RULED_littleDragons", "Dua PONG naga + pasangan dari naga ketiga." },
            { "RULED_full", "Semua tile dari satu jenis angka, tanpa angin dan naga." },
            { "RULED_bigDragons", "PONG/KONG dari ketiga naga: merah, hijau, dan putih." },
            { "RULED_mixed", "Hanya tile 1, 9, angin, dan naga." },
            { "RULED_honours", "Hanya tile angin dan naga." },
            { "RULED_kongs", "Empat KONG + 1 pasangan." },
            { "RULED_smallWinds", "Tiga PONG angin + pasangan dari angin keempat." },
            { "RULED_bigWinds", "PONG/KONG dari keempat angin." },
            { "RULED_orphans", "Satu dari tiap tile 1, 9, angin, dan naga, plus satu pasangannya." },
            { "RULED_gates", "1-1-1-2-3-4-5-6-7-8-9-9-9 satu jenis + 1 tile jenis yang sama, tertutup." },
            { "RULED_heaven", "Dealer langsung HU dengan 14 tile awal." },
            { "RULED_earth", "Pemain bukan dealer HU pada giliran pertamanya." },
            { "RULED_dragon", "Setiap PONG/KONG naga menambah poin." },
            { "RULED_chemo", "HU dengan tile yang diambil sendiri, bukan dari buangan." },
            { "RULED_concealed", "HU tanpa PONG, CHOW, atau KONG terbuka." },
            { "RULED_noFlower", "HU tanpa satu pun bunga." },
            { "RULED_seatFlower", "Bunga bernomor sama dengan kursimu (Timur 1 · Selatan 2 · Barat 3 · Utara 4)." },
            // Rules summary
            { "RULES_TITLE", "ATURAN MAIN" },
            { "RULES_INTRO", "Lengkapi 4 kombinasi + 1 pasangan lalu HU. Di mode MIN POIN, kumpulkan poin minimum dulu (bawaan 3)." },
            { "RULES_TABLE", "Ping Hu 1 · All Pongs 3 · Half Flush 3\nSeven Pairs 4 · Mixed Terminals 4\nLittle 3 Dragons 5 · Full Flush 7\nBig 3 Dragons 8 · All Honours 10 · Small 4 Winds 10\nFour Kongs 12 · 13 Orphans 13 · Tian Hu / Di Hu 13\nBig 4 Winds 15 · Nine Gates 15" },
            { "RULES_BONUS", "Bonus: PONG naga +2 · Che Mo +2 · tangan tertutup +1 · tanpa bunga +1 · bunga kursi +1 per bunga.\nSemua poin bisa diubah di ATURAN KUSTOM." },
            // Online, lobby and leaving
            { "ONLINE_TITLE", "MAIN ONLINE" },
            { "ONLINE_ACCOUNT", "Pakai akun LORVEVAN untuk main online" },
            { "BTN_PRIVATE", "BUAT MEJA PRIVAT" },
            { "BTN_PUBLIC", "BUAT MEJA PUBLIK" },
            { "INPUT_CODE", "Kode meja dari teman" },
            { "BTN_JOIN", "MASUK" },
            { "ERR_ROOM_EMPTY", "Isi kode meja dari teman." },
            { "PUBLIC_ROOMS", "MEJA PUBLIK YANG TERSEDIA" },
            { "NO_PUBLIC", "Belum ada meja publik. Buat meja sendiri!" },
            { "BTN_LOGIN", "MASUK / DAFTAR AKUN LORVEVAN" },
            { "LOBBY_TITLE", "KODE MEJA" },
            { "LOBBY_HINT", "Bagikan kode ini ke teman untuk bergabung." },
            { "SEAT_EMPTY", "Kursi kosong" },
            { "BTN_KICK", "USIR" },
            { "BTN_START_MATCH", "MULAI PERTANDINGAN" },
            { "LOBBY_WAIT", "Menunggu tuan rumah memulai pertandingan..." },
            { "CONFIRM_TITLE", "TINGGALKAN MEJA?" },
            { "CONFIRM_TEXT", "Kamu akan meninggalkan permainan yang sedang berjalan dan kembali ke menu utama." },
            { "MSG_RATING_FAILED", "Penilaian gagal dikirim. Coba lagi." },
            // Table
            { "MODE_AI", "LAWAN AI" },
            { "MODE_ONLINE", "ONLINE" },
            { "MODE_GUIDE", "LATIHAN" },
            { "WIND_FMT", "RONDE {0}" },
            { "HAND_FMT", "BABAK {0}" },
            { "WIND_E", "TIMUR" },
            { "WIND_S", "SELATAN" },
            { "WIND_W", "BARAT" },
            { "WIND_N", "UTARA" },
            { "STATUS_SEC", "{0} DETIK" },
            { "STATUS_BUSY", "MEMPROSES" },
            { "STATUS_NOTIME", "TANPA WAKTU" },
            { "BTN_CHAT", "OBROLAN" },
            { "BTN_GUIDE", "USULAN FORMASI" },
            { "PREP_TITLE", "PERSIAPAN MEJA" },
            { "PREP_WIND_DONE", "Angin kursi sudah ditentukan." },
            { "PREP_PRESS_MACHINE", "Tekan MULAI MESIN: mesin mengocok, melempar dadu, lalu membagi tile." },
            { "PREP_START_MACHINE", "MULAI MESIN" },
            { "PREP_WAITING", "Menunggu tuan rumah menyalakan mesin..." },
            { "HINT_DISCARD", "Giliranmu: geser satu tile ke atas untuk membuang." },
            { "HINT_CLAIM", "Buangan terakhir bisa kamu klaim: pilih aksi atau LEWAT." },
            { "HINT_WAITING", "Menunggu giliran {0}..." },
            { "HINT_HU_OK", "Poin sudah memenuhi minimum HU." },
            { "HINT_HU_LOW", "Baru {0} poin, belum cukup untuk HU." },
            { "ACTION_HU", "HU" },
            { "ACTION_PASS", "LEWAT" },
            { "KONG_CONCEALED", "KONG·TUTUP" },
            { "KONG_ADDED", "KONG·TAMBAH" },
            { "POINTS_ROUND", "POIN BABAK" },
            { "FLOWERS", "BUNGA" },
            // Result
            { "RESULT_HU", "HU!" },
            { "RESULT_DRAW", "SERI" },
            { "RESULT_WALL_EMPTY", "Dinding habis, tidak ada yang HU." },
            { "POINTS_LABEL", "POIN" },
            { "RESULT_CHEMO", "CHE MO (AMBIL SENDIRI)" },
            { "RESULT_CLAIM", "DARI BUANGAN" },
            { "RESULT_WINNER", "PEMENANG PERTANDINGAN: {0}" },
            { "RESULT_WAIT", "Menunggu tuan rumah memulai babak berikutnya..." },
            // Update
            { "UPDATE_AVAILABLE", "Versi baru {0} tersedia!" },
            { "BTN_UPDATE", "PERBARUI SEKARANG" },
            { "UPDATE_SKIP", "Nanti saja" },
        };

        /// <summary>
        /// English texts, kept with the same keys as the Indonesian table; any key left out here is
        /// served in Indonesian instead. Placeholder positions differ between languages: WIND_FMT
        /// is "{0} ROUND" here and "RONDE {0}" in Indonesian. Callers must therefore pass values as
        /// Get arguments rather than concatenate strings. Traced: with English current,
        /// Get("WIND_FMT", Get("WIND_E")) formats "{0} ROUND" with "EAST" and yields "EAST ROUND".
        /// </summary>
        private static readonly Dictionary<string, string> En = new Dictionary<string, string>
        {
            // Title and main menu
            { "MAHJONG", "MAHJONG" },
            { "TAGLINE", "One table. Three rivals. Your turn." },
            { "SELECT_MODE", "CHOOSE HOW TO PLAY" },
            { "BTN_START", "START GAME" },
            { "BTN_PLAY_AI", "PLAY VS AI" },
            { "BTN_ONLINE", "PLAY ONLINE" },
            { "BTN_TUTORIAL", "PLAY TUTORIAL" },
            { "BTN_DEALING", "DEALING TUTORIAL" },
            { "BTN_OPTIONS", "SETTINGS" },
            { "MENU_BATTLE", "BATTLE THE AI" },
            { "MENU_ONLINE", "ONLINE TABLE" },
            { "MENU_TRAINING", "TRAINING" },
            { "MENU_SETTINGS", "SETTINGS" },
            { "MENU_DESC_BATTLE", "Sit down with PAN, WEN and YUNG. Pick a mode and play a full match against the AI." },
            { "MENU_DESC_ONLINE", "Create a private table for friends or join a public one. Sign in with your LORVEVAN account." },
            { "MENU_DESC_TRAINING", "Learn how the tiles are dealt, or follow a guided game: discard, PONG, CHOW and HU." },
            { "MENU_DESC_SETTINGS", "Language, profile, music, camera, game mode and difficulty." },
            // Common buttons
            { "BTN_BACK", "BACK" },
            { "BTN_DONE", "DONE" },
            { "BTN_CLOSE", "CLOSE" },
            { "BTN_NEXT", "NEXT HAND" },
            { "BTN_STAY", "KEEP PLAYING" },
            { "BTN_LEAVE", "LEAVE TABLE" },
            { "BTN_END_MATCH", "END MATCH" },
            // Settings
            { "BTN_SETTINGS", "SETTINGS" },
            { "LANG_LABEL", "LANGUAGE" },
            { "BTN_PROFILE", "PLAYER PROFILE" },
            { "BTN_AUDIO", "MUSIC & SOUND" },
            { "BTN_DISPLAY", "FULLSCREEN / WINDOW" },
            { "BTN_MODE", "MODE & DIFFICULTY" },
            { "CAMERA", "CAMERA" },
            { "CAM_UP", "RAISE" },
            { "CAM_DOWN", "LOWER" },
            { "CAM_TILT_UP", "TILT UP" },
            { "CAM_TILT_DOWN", "TILT DOWN" },
            { "CAM_RESET", "RESET" },
            // Audio
            { "AUDIO_TITLE", "MUSIC & SOUND" },
            { "AUDIO_VOLUME", "MUSIC VOLUME" },
            { "AUDIO_MUTE", "MUTE MUSIC" },
            { "AUDIO_UNMUTE", "PLAY MUSIC" },
            { "SFX_ON", "SOUND EFFECTS: ON" },
            { "SFX_OFF", "SOUND EFFECTS: OFF" },
            { "VOICE_ON", "CALLOUTS: ON" },
            { "VOICE_OFF", "CALLOUTS: OFF" },
            { "VOICE_PONG", "PONG!" },
            { "VOICE_KONG", "KONG!" },
            { "VOICE_HU", "HU!" },
            // Match options
            { "MATCH_TITLE", "MODE & DIFFICULTY" },
            { "MATCH_MODE", "GAME MODE" },
            { "MODE_CHICKEN_BTN", "CHICKEN" },
            { "MODE_HOUSE_BTN", "MIN POINTS" },
            { "MODE_JOKER_BTN", "JOKER" },
            { "MIN_FAN_SELECT", "Minimum points to declare HU:" },
            { "MATCH_TEMPO", "DIFFICULTY & PACE" },
            { "TEMPO_EASY", "BEGINNER" },
            { "TEMPO_NORMAL", "STANDARD" },
            { "TEMPO_HARD", "EXPERT" },
            { "MATCH_DESC", "CHICKEN: any complete hand wins. MIN POINTS: reach the minimum score before HU. JOKER: like MIN POINTS, plus one drawn tile becomes a wild joker." },
            // Custom rules
            { "RULE_TITLE", "CUSTOM RULES" },
            { "RULE_HANDS", "WINNING HANDS" },
            { "RULE_BONUS", "BONUS POINTS" },
            { "RULE_PTS", "pts" },
            { "RULE_PER_FLOWER", "+1 per flower" },
            { "RULE_chicken", "Chicken Hand" },
            { "RULE_ping", "Ping Hu (All Chows)" },
            { "RULE_pungs", "All Pongs" },
            { "RULE_half", "Half Flush" },
            { "RULE_pairs", "Seven Pairs" },
            { "RULE_littleDragons", "Little Three Dragons" },
            { "RULE_full", "Full Flush" },
            { "RULE_bigDragons", "Big Three Dragons" },
            { "RULE_mixed", "Mixed Terminals" },
            { "RULE_honours", "All Honours" },
            { "RULE_kongs", "Four Kongs" },
            { "RULE_smallWinds", "Small Four Winds" },
            { "RULE_bigWinds", "Big Four Winds" },
            { "RULE_orphans", "Thirteen Orphans" },
            { "RULE_gates", "Nine Gates" },
            { "RULE_heaven", "Heavenly Hand" },
            { "RULE_earth", "Earthly Hand" },
            { "RULE_dragon", "Dragon Pong" },
            { "RULE_chemo", "Self-Drawn Win" },
            { "RULE_concealed", "Concealed Hand" },
            { "RULE_noFlower", "No Flowers" },
            { "RULE_seatFlower", "Seat Flower" },
            { "RULED_chicken", "Any complete hand with no special pattern: 4 sets + 1 pair." },
            { "RULED_ping", "Four chows (runs) + 1 pair, with no pongs or kongs." },
            { "RULED_pungs", "Four pongs or kongs + 1 pair, no chows." },
            { "RULED_half", "One suit only (characters, dots or bamboo) plus winds and dragons." },
            { "RULED_pairs", "Seven pairs, with no exposed sets." },
            { "RULED_littleDragons", "Pongs of two dragons plus a pair of the third dragon." },
            { "RULED_full", "All tiles from one suit, with no winds or dragons." },
            { "RULED_bigDragons", "Pongs or kongs of all three dragons: red, green and white." },
            { "RULED_mixed", "Only 1s, 9s, winds and dragons." },
            { "RULED_honours", "Winds and dragons only." },
            { "RULED_kongs", "Four kongs + 1 pair." },
            { "RULED_smallWinds", "Pongs of three winds plus a pair of the fourth wind." },
            { "RULED_bigWinds", "Pongs or kongs of all four winds." },
            { "RULED_orphans", "One of each 1, 9, wind and dragon, plus a pair of any of them." },
            { "RULED_gates", "1-1-1-2-3-4-5-6-7-8-9-9-9 of one suit plus one more tile of that suit, concealed." },
            { "RULED_heaven", "The dealer wins with the 14 starting tiles." },
            { "RULED_earth", "A non-dealer wins on their very first turn." },
            { "RULED_dragon", "Each pong or kong of dragons adds points." },
            { "RULED_chemo", "Win with a tile you drew yourself, not a discard." },
            { "RULED_concealed", "Win without any exposed pong, chow or kong." },
            { "RULED_noFlower", "Win without a single flower." },
            { "RULED_seatFlower", "A flower whose number matches your seat (East 1 · South 2 · West 3 · North 4)." },
            // Rules summary
            { "RULES_TITLE", "HOW TO PLAY" },
            { "RULES_INTRO", "Complete 4 sets + 1 pair, then declare HU. In MIN POINTS mode, reach the minimum score first (3 by default)." },
            { "RULES_TABLE", "Ping Hu 1 · All Pongs 3 · Half Flush 3\nSeven Pairs 4 · Mixed Terminals 4\nLittle 3 Dragons 5 · Full Flush 7\nBig 3 Dragons 8 · All Honours 10 · Small 4 Winds 10\nFour Kongs 12 · 13 Orphans 13 · Tian Hu / Di Hu 13\nBig 4 Winds 15 · Nine Gates 15" },
            { "RULES_BONUS", "Bonus: dragon pong +2 · self-drawn +2 · concealed hand +1 · no flowers +1 · seat flower +1 each.\nAll points can be changed in CUSTOM RULES." },
            // Online, lobby and leaving
            { "ONLINE_TITLE", "PLAY ONLINE" },
            { "ONLINE_ACCOUNT", "Online play uses your LORVEVAN account" },
            { "BTN_PRIVATE", "CREATE PRIVATE TABLE" },
            { "BTN_PUBLIC", "CREATE PUBLIC TABLE" },
            { "INPUT_CODE", "Table code from a friend" },
            { "BTN_JOIN", "JOIN" },
            { "ERR_ROOM_EMPTY", "Enter the table code from your friend." },
            { "PUBLIC_ROOMS", "OPEN PUBLIC TABLES" },
            { "NO_PUBLIC", "No public tables yet. Create your own!" },
            { "BTN_LOGIN", "SIGN IN / REGISTER LORVEVAN ACCOUNT" },
            { "LOBBY_TITLE", "TABLE CODE" },
            { "LOBBY_HINT", "Share this code so friends can join." },
            { "SEAT_EMPTY", "Empty seat" },
            { "BTN_KICK", "KICK" },
            { "BTN_START_MATCH", "START MATCH" },
            { "LOBBY_WAIT", "Waiting for the host to start the match..." },
            { "CONFIRM_TITLE", "LEAVE THE TABLE?" },
            { "CONFIRM_TEXT", "You will leave the game in progress and return to the main menu." },
            { "MSG_RATING_FAILED", "Could not send the rating. Please try again." },
            // Table
            { "MODE_AI", "VS AI" },
            { "MODE_ONLINE", "ONLINE" },
            { "MODE_GUIDE", "TUTORIAL" },
            { "WIND_FMT", "{0} ROUND" },
            { "HAND_FMT", "HAND {0}" },
            { "WIND_E", "EAST" },
            { "WIND_S", "SOUTH" },
            { "WIND_W", "WEST" },
            { "WIND_N", "NORTH" },
            { "STATUS_SEC", "{0} SEC" },
            { "STATUS_BUSY", "PROCESSING" },
            { "STATUS_NOTIME", "NO TIMER" },
            { "BTN_CHAT", "CHAT" },
            { "BTN_GUIDE", "HAND ADVICE" },
            { "PREP_TITLE", "TABLE SETUP" },
            { "PREP_WIND_DONE", "Seat winds are decided." },
            { "PREP_PRESS_MACHINE", "Press START MACHINE: it shuffles, rolls the dice and deals the tiles." },
            { "PREP_START_MACHINE", "START MACHINE" },
            { "PREP_WAITING", "Waiting for the host to start the machine..." },
            { "HINT_DISCARD", "Your turn: drag a tile upward to discard it." },
            { "HINT_CLAIM", "You can claim the last discard: choose an action or PASS." },
            { "HINT_WAITING", "Waiting for {0}..." },
            { "HINT_HU_OK", "Your points meet the HU minimum." },
            { "HINT_HU_LOW", "Only {0} points, not enough for HU yet." },
            { "ACTION_HU", "HU" },
            { "ACTION_PASS", "PASS" },
            { "KONG_CONCEALED", "KONG·HIDDEN" },
            { "KONG_ADDED", "KONG·ADDED" },
            { "POINTS_ROUND", "HAND POINTS" },
            { "FLOWERS", "FLOWERS" },
            // Result
            { "RESULT_HU", "HU!" },
            { "RESULT_DRAW", "DRAW" },
            { "RESULT_WALL_EMPTY", "The wall ran out, nobody declared HU." },
            { "POINTS_LABEL", "POINTS" },
            { "RESULT_CHEMO", "SELF-DRAWN" },
            { "RESULT_CLAIM", "ON A DISCARD" },
            { "RESULT_WINNER", "MATCH WINNER: {0}" },
            { "RESULT_WAIT", "Waiting for the host to start the next hand..." },
            // Update
            { "UPDATE_AVAILABLE", "Version {0} is available!" },
            { "BTN_UPDATE", "UPDATE NOW" },
            { "UPDATE_SKIP", "Not now" },
        };

        /// <summary>
        /// Chinese texts with the same key set. Some entries keep the Latin form, such as ACTION_HU
        /// staying "HU", while RESULT_HU becomes "胡牌！". Format strings again put {0} where the
        /// grammar needs it. Traced: Get("HAND_FMT", 2) formats "第{0}局" into "第2局", and
        /// Get("WIND_FMT", Get("WIND_S")) gives "南风圈".
        /// </summary>
        private static readonly Dictionary<string, string> Zh = new Dictionary<string, string>
        {
            // Title and main menu
            { "MAHJONG", "麻将" },
            { "TAGLINE", "一张牌桌，三位对手，轮到你了。" },
            { "SELECT_MODE", "选择游戏方式" },
            { "BTN_START", "开始游戏" },
            { "BTN_PLAY_AI", "人机对战" },
            { "BTN_ONLINE", "在线对战" },
            { "BTN_TUTORIAL", "对局教学" },
            { "BTN_DEALING", "发牌教学" },
            { "BTN_OPTIONS", "设置" },
            { "MENU_BATTLE", "人机对战" },
            { "MENU_ONLINE", "在线牌桌" },
            { "MENU_TRAINING", "练习" },
            { "MENU_SETTINGS", "设置" },
            { "MENU_DESC_BATTLE", "与 PAN、WEN、YUNG 同桌，选择模式后与 AI 打一整场比赛。" },
            { "MENU_DESC_ONLINE", "为好友创建私人牌桌，或加入公开牌桌。需登录 LORVEVAN 账号。" },
            { "MENU_DESC_TRAINING", "学习发牌流程，或跟随引导练习：打牌、碰、吃、胡。" },
            { "MENU_DESC_SETTINGS", "语言、资料、音乐、视角，以及游戏模式和难度。" },
            // Common buttons
            { "BTN_BACK", "返回" },
            { "BTN_DONE", "完成" },
            { "BTN_CLOSE", "关闭" },
            { "BTN_NEXT", "下一局" },
            { "BTN_STAY", "继续游戏" },
            { "BTN_LEAVE", "离开牌桌" },
            { "BTN_END_MATCH", "结束比赛" },
            // Settings
            { "BTN_SETTINGS", "设置" },
            { "LANG_LABEL", "语言 · LANGUAGE" },
            { "BTN_PROFILE", "玩家资料" },
            { "BTN_AUDIO", "音乐与音效" },
            { "BTN_DISPLAY", "全屏 / 窗口" },
            { "BTN_MODE", "模式与难度" },
            { "CAMERA", "视角" },
            { "CAM_UP", "升高" },
            { "CAM_DOWN", "降低" },
            { "CAM_TILT_UP", "上仰" },
            { "CAM_TILT_DOWN", "下俯" },
            { "CAM_RESET", "复位" },
            // Audio
            { "AUDIO_TITLE", "音乐与音效" },
            { "AUDIO_VOLUME", "音乐音量" },
            { "AUDIO_MUTE", "关闭音乐" },
            { "AUDIO_UNMUTE", "开启音乐" },
            { "SFX_ON", "音效：开" },
            { "SFX_OFF", "音效：关" },
            { "VOICE_ON", "报牌语音：开" },
            { "VOICE_OFF", "报牌语音：关" },
            { "VOICE_PONG", "碰！" },
            { "VOICE_KONG", "杠！" },
            { "VOICE_HU", "胡！" },
            // Match options
            { "MATCH_TITLE", "模式与难度" },
            { "MATCH_MODE", "游戏模式" },
            { "MODE_CHICKEN_BTN", "鸡胡" },
            { "MODE_HOUSE_BTN", "最低分" },
            { "MODE_JOKER_BTN", "百搭" },
            { "MIN_FAN_SELECT", "胡牌最低分数：" },
            { "MATCH_TEMPO", "难度与节奏" },
            { "TEMPO_EASY", "新手" },
            { "TEMPO_NORMAL", "标准" },
            { "TEMPO_HARD", "高手" },
            { "MATCH_DESC", "鸡胡：凑齐即可胡。最低分：分数达到最低要求才能胡。百搭：同最低分，另抽一张牌作为百搭。" },
            // Custom rules
            { "RULE_TITLE", "自定义规则" },
            { "RULE_HANDS", "和牌牌型" },
            { "RULE_BONUS", "奖励分" },
            { "RULE_PTS", "分" },
            { "RULE_PER_FLOWER", "每张花 +1" },
            { "RULE_chicken", "鸡胡" },
            { "RULE_ping", "平胡" },
            { "RULE_pungs", "碰碰胡" },
            { "RULE_half", "混一色" },
            { "RULE_pairs", "七对" },
            { "RULE_littleDragons", "小三元" },
            { "RULE_full", "清一色" },
            { "RULE_bigDragons", "大三元" },
            { "RULE_mixed", "混幺九" },
            { "RULE_honours", "字一色" },
            { "RULE_kongs", "四杠" },
            { "RULE_smallWinds", "小四喜" },
            { "RULE_bigWinds", "大四喜" },
            { "RULE_orphans", "十三幺" },
            { "RULE_gates", "九莲宝灯" },
            { "RULE_heaven", "天胡" },
            { "RULE_earth", "地胡" },
            { "RULE_dragon", "箭刻" },
            { "RULE_chemo", "自摸" },
            { "RULE_concealed", "门前清" },
            { "RULE_noFlower", "无花" },
            { "RULE_seatFlower", "正花" },
            { "RULED_chicken", "无特殊牌型的普通和牌：4组面子加1对将。" },
            { "RULED_ping", "四组顺子加一对将，没有刻子或杠。" },
            { "RULED_pungs", "四组刻子或杠加一对将，没有顺子。" },
            { "RULED_half", "只有一种花色（万、筒或条），另加风牌和箭牌。" },
            { "RULED_pairs", "七个对子，没有明牌。" },
            { "RULED_littleDragons", "两组箭牌刻子，加第三种箭牌作将。" },
            { "RULED_full", "全部为同一花色，没有风牌和箭牌。" },
            { "RULED_bigDragons", "中、发、白三组箭牌都成刻子或杠。" },
            { "RULED_mixed", "只由幺九牌和字牌组成。" },
            { "RULED_honours", "全部由风牌和箭牌组成。" },
            { "RULED_kongs", "四组杠加一对将。" },
            { "RULED_smallWinds", "三组风牌刻子，加第四种风牌作将。" },
            { "RULED_bigWinds", "东南西北四组风牌都成刻子或杠。" },
            { "RULED_orphans", "幺九牌和字牌各一张，其中一种成对。" },
            { "RULED_gates", "同一花色1112345678999，再加任意一张同花色牌，门前清。" },
            { "RULED_heaven", "庄家以起手14张牌直接胡牌。" },
            { "RULED_earth", "闲家在自己的第一巡即胡牌。" },
            { "RULED_dragon", "每组箭牌刻子或杠都加分。" },
            { "RULED_chemo", "用自己摸到的牌胡牌，而非别人打出的牌。" },
            { "RULED_concealed", "没有明碰、明吃或明杠而胡牌。" },
            { "RULED_noFlower", "一张花牌都没有而胡牌。" },
            { "RULED_seatFlower", "花牌号码与座位相符（东1 · 南2 · 西3 · 北4）。" },
            // Rules summary
            { "RULES_TITLE", "玩法规则" },
            { "RULES_INTRO", "凑齐4组面子加1对将即可胡牌。最低分模式需先达到最低分数（默认3分）。" },
            { "RULES_TABLE", "平胡 1 · 碰碰胡 3 · 混一色 3\n七对 4 · 混幺九 4 · 小三元 5\n清一色 7 · 大三元 8 · 字一色 10\n小四喜 10 · 四杠 12 · 十三幺 13\n天胡 / 地胡 13 · 大四喜 15 · 九莲宝灯 15" },
            { "RULES_BONUS", "奖励：箭刻 +2 · 自摸 +2 · 门前清 +1 · 无花 +1 · 正花每张 +1。\n所有分数都可在“自定义规则”中修改。" },
            // Online, lobby and leaving
            { "ONLINE_TITLE", "在线对战" },
            { "ONLINE_ACCOUNT", "在线对战需使用 LORVEVAN 账号" },
            { "BTN_PRIVATE", "创建私人牌桌" },
            { "BTN_PUBLIC", "创建公开牌桌" },
            { "INPUT_CODE", "输入好友的牌桌代码" },
            { "BTN_JOIN", "加入" },
            { "ERR_ROOM_EMPTY", "请输入好友的牌桌代码。" },
            { "PUBLIC_ROOMS", "公开牌桌" },
            { "NO_PUBLIC", "暂无公开牌桌，自己创建一个吧！" },
            { "BTN_LOGIN", "登录 / 注册 LORVEVAN 账号" },
            { "LOBBY_TITLE", "牌桌代码" },
            { "LOBBY_HINT", "把代码分享给好友即可加入。" },
            { "SEAT_EMPTY", "空位" },
            { "BTN_KICK", "踢出" },
            { "BTN_START_MATCH", "开始比赛" },
            { "LOBBY_WAIT", "等待房主开始比赛…" },
            { "CONFIRM_TITLE", "离开牌桌？" },
            { "CONFIRM_TEXT", "你将离开正在进行的牌局并返回主菜单。" },
            { "MSG_RATING_FAILED", "评价发送失败，请重试。" },
            // Table
            { "MODE_AI", "人机对战" },
            { "MODE_ONLINE", "在线" },
            { "MODE_GUIDE", "教学" },
            { "WIND_FMT", "{0}圈" },
            { "HAND_FMT", "第{0}局" },
            { "WIND_E", "东风" },
            { "WIND_S", "南风" },
            { "WIND_W", "西风" },
            { "WIND_N", "北风" },
            { "STATUS_SEC", "{0} 秒" },
            { "STATUS_BUSY", "处理中" },
            { "STATUS_NOTIME", "不限时" },
            { "BTN_CHAT", "聊天" },
            { "BTN_GUIDE", "组牌建议" },
            { "PREP_TITLE", "开局准备" },
            { "PREP_WIND_DONE", "座位风位已确定。" },
            { "PREP_PRESS_MACHINE", "按“启动牌机”：自动洗牌、掷骰并发牌。" },
            { "PREP_START_MACHINE", "启动牌机" },
            { "PREP_WAITING", "等待房主启动牌机…" },
            { "HINT_DISCARD", "轮到你了：把一张牌向上拖出即可打出。" },
            { "HINT_CLAIM", "可以吃碰上一张弃牌：选择操作或点“过”。" },
            { "HINT_WAITING", "等待 {0} 出牌…" },
            { "HINT_HU_OK", "分数已达到胡牌最低要求。" },
            { "HINT_HU_LOW", "目前仅 {0} 分，尚不够胡牌。" },
            { "ACTION_HU", "HU" },
            { "ACTION_PASS", "过" },
            { "KONG_CONCEALED", "暗杠" },
            { "KONG_ADDED", "加杠" },
            { "POINTS_ROUND", "本局分数" },
            { "FLOWERS", "花牌" },
            // Result
            { "RESULT_HU", "胡牌！" },
            { "RESULT_DRAW", "流局" },
            { "RESULT_WALL_EMPTY", "牌墙已摸完，无人胡牌。" },
            { "POINTS_LABEL", "分" },
            { "RESULT_CHEMO", "自摸" },
            { "RESULT_CLAIM", "接炮" },
            { "RESULT_WINNER", "本场冠军：{0}" },
            { "RESULT_WAIT", "等待房主开始下一局…" },
            // Update
            { "UPDATE_AVAILABLE", "新版本 {0} 已发布！" },
            { "BTN_UPDATE", "立即更新" },
            { "UPDATE_SKIP", "以后再说" },
        };

        /// <summary>
        /// Maps each accepted language code to its table. Its keys are the only codes that Init and
        /// Set keep; anything else becomes Default. Static field initializers run in textual order,
        /// so this declaration must stay below Id, En and Zh. Placed above them, it would store
        /// null tables, and Get would fail with a NullReferenceException.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Tables = new Dictionary<string, Dictionary<string, string>>
        {
            { "id", Id },
            { "en", En },
            { "zh", Zh },
        };

        /// Language code in use: "id", "en" or "zh".
        public static string Current
        {
            // Lazy accessor. Get reads this property, so any text request also triggers the first
            // load.
            get
            {
                // Runs Init only on the first read when neither Init nor Set has run. Later reads
                // return the cached field without touching PlayerPrefs.
                if (!loaded) { Init(); }
                return current;
            }
        }

        /// Loads the saved language; an unknown or missing choice means Indonesian.
        public static void Init()
        {
            // Marks the load as done before reading, so calling Init directly also stops the lazy
            // load in Current. Calling Init again re-reads the stored value and overwrites
            // current. Because Set stores what it selects, the two normally agree.
            loaded = true;
            // PlayerPrefs returns the supplied default when the entry is absent. On a first launch
            // this yields "id".
            string saved = PlayerPrefs.GetString(PrefsKey, Default);
            // Rejects stored values that are not table keys. A stored "fr", or a differently cased
            // "EN", resolves to "id", so current always indexes Tables safely.
            current = saved != null && Tables.ContainsKey(saved) ? saved : Default;
        }

        /// Switches the language and remembers it for the next start.
        public static void Set(string code)
        {
            // Setting the flag here stops a later Current read from calling Init and replacing the
            // choice just made.
            loaded = true;
            // Same validation as Init. Set("en") keeps "en", while Set("EN"), Set("fr") and
            // Set(null) all select "id", because the lookup is case-sensitive.
            current = code != null && Tables.ContainsKey(code) ? code : Default;
            // Stores the validated code rather than the raw argument, so the value Init reads back
            // always passes its check.
            PlayerPrefs.SetString(PrefsKey, current);
            // Writes PlayerPrefs to disk now instead of waiting for the application to quit, so
            // the choice is kept even if the process ends abruptly.
            PlayerPrefs.Save();
        }

        /// Text for a key in the current language, falling back to Indonesian, then to the key itself; args fill {0}, {1}...
        public static string Get(string key, params object[] args)
        {
            // A null key would make Dictionary.TryGetValue throw ArgumentNullException, so it
            // short-circuits to an empty string instead.
            if (key == null) { return ""; }
            string text;
            // Two-step lookup: first the current table, then the Indonesian one, then the key
            // itself. Get("NO_SUCH_KEY") returns "NO_SUCH_KEY", which makes missing entries
            // visible on screen. When the current language is Indonesian, both lookups hit the
            // same table, which is harmless.
            if (!Tables[Current].TryGetValue(key, out text) && !Id.TryGetValue(key, out text)) { return key; }
            // With no arguments the text is returned unformatted, so placeholders stay literal.
            // Get("HAND_FMT") in English returns "HAND {0}". Passing a bare null as params also
            // lands here, because args itself is then null.
            if (args == null || args.Length == 0) { return text; }
            // Fills the placeholders in order. Get("HAND_FMT", 3) gives "HAND 3", and
            // Get("HINT_HU_LOW", 2) in English gives "Only 2 points, not enough for HU yet." Extra
            // arguments are ignored. A text referring to {1} with only one argument makes
            // string.Format throw FormatException, which is caught, and the unformatted text is
            // returned.
            try { return string.Format(text, args); }
            catch (FormatException) { return text; }
        }

        /// <summary>
        /// Each shortcut property calls Get on every read, so it reflects a language change made
        /// with Set without any refresh. A string a caller has already copied keeps the old
        /// language. The property name and its key string are written separately, so renaming a key
        /// means editing both. Keys that need arguments have no property and are reached through
        /// Get. These include WIND_FMT, HAND_FMT, STATUS_SEC, HINT_WAITING, HINT_HU_LOW,
        /// RESULT_WINNER and UPDATE_AVAILABLE.
        /// </summary>
        public static string ACTION_HU => Get("ACTION_HU");
        /// <summary>
        /// "LEWAT", "PASS" or "过", the label for declining a claim on the last discard.
        /// </summary>
        public static string ACTION_PASS => Get("ACTION_PASS");
        /// <summary>
        /// AUDIO_MUTE and AUDIO_UNMUTE are separate labels, so the caller chooses which one to show
        /// based on the current music state.
        /// </summary>
        public static string AUDIO_MUTE => Get("AUDIO_MUTE");
        public static string AUDIO_TITLE => Get("AUDIO_TITLE");
        public static string AUDIO_UNMUTE => Get("AUDIO_UNMUTE");
        public static string AUDIO_VOLUME => Get("AUDIO_VOLUME");
        /// <summary>
        /// BTN_AUDIO and AUDIO_TITLE hold the same text in each table but remain separate keys, so
        /// either can be reworded independently.
        /// </summary>
        public static string BTN_AUDIO => Get("BTN_AUDIO");
        public static string BTN_BACK => Get("BTN_BACK");
        public static string BTN_CHAT => Get("BTN_CHAT");
        public static string BTN_CLOSE => Get("BTN_CLOSE");
        public static string BTN_DISPLAY => Get("BTN_DISPLAY");
        public static string BTN_DONE => Get("BTN_DONE");
        /// <summary>
        /// No property exists for BTN_DEALING, even though every table defines it; it is read
        /// through Get("BTN_DEALING").
        /// </summary>
        public static string BTN_END_MATCH => Get("BTN_END_MATCH");
        public static string BTN_GUIDE => Get("BTN_GUIDE");
        public static string BTN_JOIN => Get("BTN_JOIN");
        public static string BTN_KICK => Get("BTN_KICK");
        public static string BTN_LEAVE => Get("BTN_LEAVE");
        public static string BTN_LOGIN => Get("BTN_LOGIN");
        public static string BTN_MODE => Get("BTN_MODE");
        public static string BTN_NEXT => Get("BTN_NEXT");
        public static string BTN_ONLINE => Get("BTN_ONLINE");
        /// <summary>
        /// BTN_OPTIONS, BTN_SETTINGS and MENU_SETTINGS resolve to the same word in each language
        /// today, yet stay separate keys.
        /// </summary>
        public static string BTN_OPTIONS => Get("BTN_OPTIONS");
        public static string BTN_PLAY_AI => Get("BTN_PLAY_AI");
        public static string BTN_PRIVATE => Get("BTN_PRIVATE");
        public static string BTN_PUBLIC => Get("BTN_PUBLIC");
        public static string BTN_SETTINGS => Get("BTN_SETTINGS");
        public static string BTN_START => Get("BTN_START");
        public static string BTN_START_MATCH => Get("BTN_START_MATCH");
        public static string BTN_STAY => Get("BTN_STAY");
        public static string BTN_TUTORIAL => Get("BTN_TUTORIAL");
        public static string CONFIRM_TEXT => Get("CONFIRM_TEXT");
        public static string CONFIRM_TITLE => Get("CONFIRM_TITLE");
        public static string ERR_ROOM_EMPTY => Get("ERR_ROOM_EMPTY");
        /// <summary>
        /// HINT_CLAIM and HINT_DISCARD are complete sentences without placeholders, so they can be
        /// shown as returned.
        /// </summary>
        public static string HINT_CLAIM => Get("HINT_CLAIM");
        public static string HINT_DISCARD => Get("HINT_DISCARD");
        /// <summary>
        /// HINT_HU_OK has a property because it has no placeholder. Its counterpart HINT_HU_LOW
        /// needs the current point count and must go through Get with an argument.
        /// </summary>
        public static string HINT_HU_OK => Get("HINT_HU_OK");
        public static string INPUT_CODE => Get("INPUT_CODE");
        /// <summary>
        /// KONG_ADDED and KONG_CONCEALED use a middle dot in Indonesian and English but become
        /// short two-character terms in Chinese, so any label sized for them must fit both forms.
        /// </summary>
        public static string KONG_ADDED => Get("KONG_ADDED");
        public static string KONG_CONCEALED => Get("KONG_CONCEALED");
        /// <summary>
        /// The Indonesian and Chinese entries keep the English word beside the local one, so a
        /// player who selected an unfamiliar language can still find this setting.
        /// </summary>
        public static string LANG_LABEL => Get("LANG_LABEL");
        public static string LOBBY_HINT => Get("LOBBY_HINT");
        public static string LOBBY_TITLE => Get("LOBBY_TITLE");
        public static string LOBBY_WAIT => Get("LOBBY_WAIT");
        /// <summary>
        /// Indonesian and English both map MAHJONG to its own key text. A missing entry would look
        /// identical to a found one in those languages; only Chinese shows a different result.
        /// </summary>
        public static string MAHJONG => Get("MAHJONG");
        public static string MATCH_DESC => Get("MATCH_DESC");
        public static string MATCH_MODE => Get("MATCH_MODE");
        public static string MATCH_TEMPO => Get("MATCH_TEMPO");
        /// <summary>
        /// MATCH_TITLE matches BTN_MODE in every table, so the screen heading and the button that
        /// opens it read alike.
        /// </summary>
        public static string MATCH_TITLE => Get("MATCH_TITLE");
        public static string MENU_BATTLE => Get("MENU_BATTLE");
        public static string MENU_DESC_BATTLE => Get("MENU_DESC_BATTLE");
        public static string MENU_DESC_ONLINE => Get("MENU_DESC_ONLINE");
        public static string MENU_DESC_SETTINGS => Get("MENU_DESC_SETTINGS");
        public static string MENU_DESC_TRAINING => Get("MENU_DESC_TRAINING");
        public static string MENU_ONLINE => Get("MENU_ONLINE");
        public static string MENU_SETTINGS => Get("MENU_SETTINGS");
        public static string MENU_TRAINING => Get("MENU_TRAINING");
        /// <summary>
        /// MODE_AI, MODE_ONLINE and MODE_GUIDE are the short table-header tags. The longer menu
        /// names come from the MENU_ and BTN_ keys.
        /// </summary>
        public static string MODE_AI => Get("MODE_AI");
        public static string MODE_GUIDE => Get("MODE_GUIDE");
        public static string MODE_ONLINE => Get("MODE_ONLINE");
        public static string MSG_RATING_FAILED => Get("MSG_RATING_FAILED");
        public static string NO_PUBLIC => Get("NO_PUBLIC");
        public static string ONLINE_ACCOUNT => Get("ONLINE_ACCOUNT");
        public static string ONLINE_TITLE => Get("ONLINE_TITLE");
        public static string PUBLIC_ROOMS => Get("PUBLIC_ROOMS");
        /// <summary>
        /// RESULT_CHEMO and RESULT_CLAIM describe how the winning tile arrived: drawn by the
        /// winner, or taken from a discard.
        /// </summary>
        public static string RESULT_CHEMO => Get("RESULT_CHEMO");
        public static string RESULT_CLAIM => Get("RESULT_CLAIM");
        /// <summary>
        /// RESULT_DRAW is the heading for a hand with no winner; RESULT_WALL_EMPTY gives the
        /// sentence explaining it.
        /// </summary>
        public static string RESULT_DRAW => Get("RESULT_DRAW");
        public static string RESULT_HU => Get("RESULT_HU");
        public static string RESULT_WAIT => Get("RESULT_WAIT");
        public static string RESULT_WALL_EMPTY => Get("RESULT_WALL_EMPTY");
        /// <summary>
        /// RULES_BONUS contains an explicit line break, so it renders on two lines wherever line
        /// breaks are honoured.
        /// </summary>
        public static string RULES_BONUS => Get("RULES_BONUS");
        public static string RULES_INTRO => Get("RULES_INTRO");
        /// <summary>
        /// RULES_TABLE is fixed text with embedded line breaks. Indonesian and English use six
        /// lines, Chinese five, so the layout must allow a varying line count. Its point figures
        /// are constant strings and do not follow any values edited elsewhere.
        /// </summary>
        public static string RULES_TABLE => Get("RULES_TABLE");
        public static string RULES_TITLE => Get("RULES_TITLE");
        /// <summary>
        /// SEAT_EMPTY is the placeholder name shown for an unoccupied lobby seat.
        /// </summary>
        public static string SEAT_EMPTY => Get("SEAT_EMPTY");
        public static string SELECT_MODE => Get("SELECT_MODE");
        /// <summary>
        /// SFX_ON and SFX_OFF, like VOICE_ON and VOICE_OFF, each carry the full label with its
        /// state, so the caller shows one or the other instead of combining a label with a state
        /// word.
        /// </summary>
        public static string SFX_OFF => Get("SFX_OFF");
        public static string SFX_ON => Get("SFX_ON");
        /// <summary>
        /// STATUS_BUSY and STATUS_NOTIME are fixed status words. The countdown variant STATUS_SEC
        /// needs the seconds value through Get, as in Get("STATUS_SEC", 15), which gives "15 SEC"
        /// in English.
        /// </summary>
        public static string STATUS_BUSY => Get("STATUS_BUSY");
        public static string STATUS_NOTIME => Get("STATUS_NOTIME");
        public static string TAGLINE => Get("TAGLINE");
        /// <summary>
        /// TEMPO_EASY, TEMPO_NORMAL and TEMPO_HARD are the three difficulty labels. Their order
        /// here is alphabetical by name, not by difficulty.
        /// </summary>
        public static string TEMPO_EASY => Get("TEMPO_EASY");
        public static string TEMPO_HARD => Get("TEMPO_HARD");
        public static string TEMPO_NORMAL => Get("TEMPO_NORMAL");
        /// <summary>
        /// VOICE_PONG, VOICE_KONG and VOICE_HU exist in every table but have no property; they are
        /// read through Get.
        /// </summary>
        public static string VOICE_OFF => Get("VOICE_OFF");
        public static string VOICE_ON => Get("VOICE_ON");
        /// <summary>
        /// The four wind names are plain words that are meant as the argument to WIND_FMT.
        /// Get("WIND_FMT", WIND_E) gives "RONDE TIMUR" in Indonesian and "东风圈" in Chinese, because
        /// each format places {0} differently.
        /// </summary>
        public static string WIND_E => Get("WIND_E");
        public static string WIND_N => Get("WIND_N");
        public static string WIND_S => Get("WIND_S");
        public static string WIND_W => Get("WIND_W");
    }
}
