using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace WelmeTor.Tests {

    public class SystemTests : SetupTest {
        const string TestKey = @"Software\WelmeTorTests";

        [Fact]
        public void RegWriteAndDelete() {
            try {
                Sib.RegWrite(@"HKCU\" + TestKey + @"\Fonts", "[FontsFolder]x");
                Sib.RegWrite(@"HKEY_CURRENT_USER\" + TestKey + @"\Empty");
                Sib.RegWrite(@"HKCU\" + TestKey + @"\Soft", "1");
                Sib.RegWrite64(@"HKCU\" + TestKey + @"\Welme", "64");
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(TestKey)) {
                    Assert.Equal(Tools.ExpandPath("[FontsFolder]x"), key.GetValue("Fonts"));
                    Assert.NotNull(key.OpenSubKey("Empty"));
                    Assert.Equal("1", key.GetValue("Soft"));
                }
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).OpenSubKey(TestKey)) {
                    Assert.Equal("64", key.GetValue("Welme"));
                }
                Sib.RegDeleteValue(@"HKCU\" + TestKey + @"\Fonts");
                Assert.Null(Registry.GetValue(@"HKEY_CURRENT_USER\" + TestKey, "Fonts", null));
                Sib.RegDeleteKey(@"HKCU\" + TestKey);
                Assert.Null(Registry.CurrentUser.OpenSubKey(TestKey));
                Sib.RegDeleteKey(@"HKCU\" + TestKey);
            } finally {
                Registry.CurrentUser.DeleteSubKeyTree(TestKey, false);
            }
        }

        [Fact]
        public void KillProcessEndsItByName() {
            string name = "wt" + Guid.NewGuid().ToString("N").Substring(0, 10);
            File.Copy("/bin/sleep", Path.Combine(dir, name));
            Process.Start("/bin/chmod", "+x " + Path.Combine(dir, name)).WaitForExit();
            using (Process process = Process.Start(Path.Combine(dir, name), "30"))
            using (Process other = Process.Start(Path.Combine(dir, name), "30")) {
                Sib.KillProcess(name);
                Assert.True(process.WaitForExit(5000));
                Assert.True(other.WaitForExit(5000));
            }
        }

        [Fact]
        public void ServicesInstallStopAndStart() {
            string file = MakeFile("service.exe");
            Sib.InstallService("WelmeTorTest", "WelmeTor test", file);
            Assert.Throws<ActionFailureException>(() => Sib.InstallService("WelmeTorTest", "WelmeTor test", file));
            Sib.StopService("WelmeTorTest");
            Sib.StartService("WelmeTorTest");
            Assert.Throws<ActionFailureException>(() => Sib.InstallService("WelmeTorMissing", "missing", Path.Combine(dir, "missing.exe")));
            Assert.Throws<ActionFailureException>(() => Sib.StartService("WelmeTorUnknown"));
        }

        [Fact]
        public void ExecuteProcessGivesExitCodeOutputAndErrors() {
            ActionResult result = Sib.ExecuteProcess("/bin/sh", "-c \"echo out; exit 3\"");
            Assert.Equal(3, result.ExitCode);
            Assert.Equal("\nout", result.Out);
            Assert.NotEqual("", Sib.ExecuteProcess(Path.Combine(dir, "missing")).Errors);
        }

        [Fact]
        public void ExpandPathAndSystemFolders() {
            Environment.SetEnvironmentVariable("WELMETOR_TEST_NAME", "x");
            string fonts = SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_FONTS);
            Assert.Equal(fonts + "\\x", Tools.ExpandPath("[FontsFolder]%WELMETOR_TEST_NAME%"));
            Assert.True(Tools.IsSystemFolder("\"" + fonts + "\\\""));
            Assert.False(Tools.IsSystemFolder(fonts + "\\x"));
        }

        [Fact]
        public void ComputerIdIsStableSha256() {
            string id = Tools.GetComputerID();
            Assert.Matches("^[0-9A-F]{64}$", id);
            Assert.Equal(id, Tools.GetComputerID());
        }
    }
}
