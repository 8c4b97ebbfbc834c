using System;
using System.IO;
using System.Text;
using Xunit;

namespace WelmeTor.Tests {

    public class FileTests : SetupTest {
        static string Fonts {
            get {
                return SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_FONTS);
            }
        }

        [Fact]
        public void CreateDirExpandsFolderMacroAndVariable() {
            string name = Path.GetFileName(dir) + "-created";
            Environment.SetEnvironmentVariable("WELMETOR_TEST_DIR", name);
            Sib.CreateDir("[LocalAppDataFolder]%WELMETOR_TEST_DIR%");
            string created = Path.Combine(SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_LOCAL_APPDATA), name);
            Assert.True(Directory.Exists(created));
            Directory.Delete(created);
        }

        [Fact]
        public void InstallFilesMovesTreeAndInstallFileRenames() {
            MakeFile(Path.Combine("source", "sub", "a.txt"), "a");
            string target = Path.Combine(dir, "target");
            Sib.InstallFiles(target, Path.Combine(dir, "source"));
            Assert.False(File.Exists(Path.Combine(dir, "source", "sub", "a.txt")));
            Sib.InstallFile(Path.Combine(target, "sub", "a.txt"), target, "b.txt");
            Assert.Equal("a", File.ReadAllText(Path.Combine(target, "b.txt")));
            Assert.Throws<ActionFailureException>(() => Sib.InstallFile(Path.Combine(target, "b.txt"), Path.Combine(dir, "missing")));
        }

        [Fact]
        public void DeleteFileAndDirLeaveSystemFolder() {
            string file = MakeFile(Path.Combine("tree", "sub", "a.txt"));
            Sib.DeleteFile(file);
            Assert.False(File.Exists(file));
            MakeFile(Path.Combine("tree", "b.txt"));
            Sib.DeleteDir(Path.Combine(dir, "tree"), true);
            Assert.False(Directory.Exists(Path.Combine(dir, "tree")));
            string fonts = Fonts;
            Sib.DeleteDir("[FontsFolder]", true);
            Assert.True(Directory.Exists(fonts));
        }

        [Fact]
        public void CreateShortcutWritesShellLink() {
            string link = Path.Combine(dir, "app.lnk");
            Sib.CreateShortcut(link, "/opt/app/app.exe", "--quiet", "/opt/app", "The app");
            string raw = Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(link));
            Assert.StartsWith("L\0\0\0\u0001\u0014\u0002\0", raw);
            Assert.Equal(0x4C + 0x2D, raw.IndexOf("/opt/app/app.exe\0"));  // after the header, LinkInfo's header and VolumeID
            foreach (string text in new[] { "The app", "/opt/app", "--quiet" }) {
                Assert.Contains((char)text.Length + "\0" + Encoding.GetEncoding(28591).GetString(Encoding.Unicode.GetBytes(text)), raw);
            }
        }

        [Fact]
        public void RegisterFontCopiesAndRegistersIt() {
            string font = Path.GetFileName(dir) + ".ttf";
            File.Copy("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", Path.Combine(dir, font));
            const string fontsKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";
            try {
                Sib.RegisterFont(Path.Combine(dir, font));
                Assert.True(File.Exists(Path.Combine(Fonts, font)));
                Assert.Equal(font, Microsoft.Win32.Registry.GetValue(fontsKey, "DejaVu Sans (TrueType)", null));
            } finally {
                File.Delete(Path.Combine(Fonts, font));
                (fontsKey + @"\DejaVu Sans (TrueType)").DeleteValue(false);
            }
            Assert.Throws<ActionFailureException>(() => Sib.RegisterFont(Path.Combine(dir, "missing.ttf")));
        }

        [Fact]
        public void WallpaperWritesStyle() {
            const string desktop = @"HKEY_CURRENT_USER\Control Panel\Desktop";
            try {
                Sib.Wallpaper(MakeFile("wallpaper.bmp", "BM"));
                Assert.Equal("2", Microsoft.Win32.Registry.GetValue(desktop, "WallpaperStyle", null));
                Assert.Equal("0", Microsoft.Win32.Registry.GetValue(desktop, "TileWallpaper", null));
            } finally {
                (desktop + @"\WallpaperStyle").DeleteValue(false);
                (desktop + @"\TileWallpaper").DeleteValue(false);
            }
            Assert.Throws<ActionFailureException>(() => Sib.Wallpaper(Path.Combine(dir, "missing.bmp")));
        }

        [Fact]
        public void ZipPacksExpandsAndRefusesEntriesOutside() {
            MakeFile(Path.Combine("packed", "sub", "файл.txt"), "a");
            string zip = Path.Combine(dir, "packed.zip");
            Zip.PackingZIP(Path.Combine(dir, "packed"), zip);
            Zip.ExpandZIP(zip, Path.Combine(dir, "expanded"));
            Assert.Equal("a", File.ReadAllText(Path.Combine(dir, "expanded", "sub", "файл.txt")));

            string evil = Path.Combine(dir, "evil.zip");
            using (Ionic.Zip.ZipFile archive = new Ionic.Zip.ZipFile()) {
                archive.AddEntry("../outside.txt", "x");
                archive.Save(evil);
            }
            Assert.Contains("outside target folder", Assert.Throws<ActionFailureException>(() => Zip.ExpandZIP(evil, Path.Combine(dir, "expanded"))).Message);
            Assert.False(File.Exists(Path.Combine(dir, "outside.txt")));
            Assert.Throws<ActionFailureException>(() => Zip.ExpandZIP(Path.Combine(dir, "missing.zip"), dir));
        }
    }
}
