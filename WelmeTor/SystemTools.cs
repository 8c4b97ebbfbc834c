using System;
using System.Drawing.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace WelmeTor {

    /// <summary>
    /// Windows' special folders and fonts
    /// </summary>
    public static class SystemTools {
        /// <summary>
        /// Windows' special folders, at their CSIDL values
        /// </summary>
        public enum SpecialFolderCSIDL {
            CSIDL_PERSONAL = 0x05,
            CSIDL_RECENT = 0x08,
            CSIDL_SENDTO = 0x09,
            CSIDL_NETHOOD = 0x13,
            CSIDL_FONTS = 0x14,
            CSIDL_COMMON_STARTMENU = 0x16,
            CSIDL_COMMON_PROGRAMS = 0x17,
            CSIDL_COMMON_DESKTOPDIRECTORY = 0x19,
            CSIDL_APPDATA = 0x1a,
            CSIDL_LOCAL_APPDATA = 0x1c,
            CSIDL_COMMON_ALTSTARTUP = 0x1e,
            CSIDL_COMMON_FAVORITES = 0x1f,
            CSIDL_COMMON_APPDATA = 0x23,
            CSIDL_WINDOWS = 0x24,
            CSIDL_SYSTEM = 0x25,
            CSIDL_PROGRAM_FILES = 0x26,
            CSIDL_MYPICTURES = 0x27,
            CSIDL_SYSTEMX86 = 0x29,
            CSIDL_PROGRAM_FILES_COMMON = 0x2b,
            CSIDL_COMMON_TEMPLATES = 0x2d,
            CSIDL_COMMON_ADMINTOOLS = 0x2f
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern int SHGetFolderPathW(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags, StringBuilder pszPath);

        /// <summary>
        /// Path of a special folder; empty where Windows has none
        /// </summary>
        public static string GetFolderPath(SpecialFolderCSIDL csidl) {
            StringBuilder path = new StringBuilder(260);
            if (SHGetFolderPathW(IntPtr.Zero, (int)csidl, IntPtr.Zero, 0, path) != 0) {
                return "";
            }
            return path.ToString();
        }

        /// <summary>
        /// Copy a TrueType font into the fonts folder and register it under its family name
        /// </summary>
        public static void RegisterFont(string fontPath) {
            string fileName = Path.GetFileName(fontPath);
            File.Copy(fontPath, Path.Combine(GetFolderPath(SpecialFolderCSIDL.CSIDL_FONTS), fileName), true);
            using (PrivateFontCollection fonts = new PrivateFontCollection()) {
                fonts.AddFontFile(fontPath);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts",
                    fonts.Families[0].Name + " (TrueType)", fileName);
            }
        }
    }
}
