using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace WelmeTor {

    /// <summary>
    /// The desktop's wallpaper
    /// </summary>
    public static class LibWallpaper {
        const uint SPI_SETDESKWALLPAPER = 0x14;
        const uint SPIF_UPDATEINIFILE = 0x01;
        const uint SPIF_SENDWININICHANGE = 0x02;

        /// <summary>
        /// How the wallpaper fills the desktop
        /// </summary>
        public enum Style {
            Stretched
        }

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool SystemParametersInfoW(uint action, uint param, string value, uint winIni);

        /// <summary>
        /// Make an image file the desktop's wallpaper
        /// </summary>
        public static void Set(string path, Style style) {
            const string desktop = @"HKEY_CURRENT_USER\Control Panel\Desktop";
            Registry.SetValue(desktop, "WallpaperStyle", "2");
            Registry.SetValue(desktop, "TileWallpaper", "0");
            if (!SystemParametersInfoW(SPI_SETDESKWALLPAPER, 0, path, SPIF_UPDATEINIFILE | SPIF_SENDWININICHANGE)) {
                throw new Win32Exception();
            }
        }
    }
}
