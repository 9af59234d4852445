using System;
using System.Runtime.InteropServices;

namespace SelvoTec
{
    /// <summary>What to do once a sign-in started from the online menu completes.</summary>
    public enum PendingLogin { None, CreateOnline, JoinOnline }

    /// <summary>The browser page's bridge; only the WebGL build has one.</summary>
    public static class WebPlatform
    {
#if UNITY_WEBGL && !UNITY_EDITOR
        [DllImport("__Internal")] static extern void LorvevanWebReady();
        public static void Ready() { LorvevanWebReady(); }
#else
        public static void Ready() { }
#endif
    }

    /// <summary>The iOS login sheet; only the iOS build has one.</summary>
    public static class IosPlatform
    {
#if UNITY_IOS && !UNITY_EDITOR
        [DllImport("__Internal")] static extern void LorvevanCloseLogin();
        public static void CloseLogin() { LorvevanCloseLogin(); }
#else
        public static void CloseLogin() { }
#endif
    }

    /// <summary>The standalone player's open-file dialog for a profile photo.</summary>
    public static class PhotoPicker
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct OpenFileName
        {
            public int lStructSize;
            public IntPtr hwndOwner, hInstance;
            public string lpstrFilter, lpstrCustomFilter;
            public int nMaxCustFilter, nFilterIndex;
            public IntPtr lpstrFile;
            public int nMaxFile;
            public string lpstrFileTitle;
            public int nMaxFileTitle;
            public string lpstrInitialDir, lpstrTitle;
            public int Flags;
            public short nFileOffset, nFileExtension;
            public string lpstrDefExt;
            public IntPtr lCustData, lpfnHook;
            public string lpTemplateName;
            public IntPtr pvReserved;
            public int dwReserved, FlagsEx;
        }
        [DllImport("comdlg32.dll", CharSet = CharSet.Unicode)] static extern bool GetOpenFileNameW(ref OpenFileName dialog);
        [DllImport("comdlg32.dll")] static extern int CommDlgExtendedError();

        /// <summary>The chosen file's path, "" when cancelled, "ERROR:…" when the dialog fails.</summary>
        public static string Choose()
        {
            const int MaxPath = 1024;
            var buffer = Marshal.AllocHGlobal(MaxPath * 2);
            try
            {
                Marshal.WriteInt16(buffer, 0);
                var dialog = new OpenFileName
                {
                    lStructSize = Marshal.SizeOf<OpenFileName>(),
                    lpstrFilter = "Foto (JPG, PNG)\0*.jpg;*.jpeg;*.png\0",
                    lpstrFile = buffer,
                    nMaxFile = MaxPath,
                    lpstrTitle = "Pilih foto",
                    Flags = 0x00081808,
                };
                if (GetOpenFileNameW(ref dialog)) { return Marshal.PtrToStringUni(buffer); }
                var error = CommDlgExtendedError();
                return error == 0 ? "" : "ERROR:" + error;
            }
            catch (Exception e) { return "ERROR:" + e.Message; }
            finally { Marshal.FreeHGlobal(buffer); }
        }
    }
}
