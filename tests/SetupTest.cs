using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using WelmeTor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelmeTor.Tests {

    /// <summary>
    /// A test run as the host runs setup steps: a new session whose log lines it keeps, and a folder of its own
    /// </summary>
    public abstract class SetupTest : IDisposable {
        protected static readonly List<string> Lines = new List<string>();
        static Delegate log;

        protected readonly Session session;
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "welmetor-test-" + Guid.NewGuid().ToString("N"));

        protected SetupTest() {
            if (log == null) {
                log = Delegate.CreateDelegate(typeof(Session).GetNestedType("ClrLog", BindingFlags.NonPublic),
                    typeof(SetupTest).GetMethod("Receive", BindingFlags.NonPublic | BindingFlags.Static));
            }
            Lines.Clear();
            session = new Session(Marshal.GetFunctionPointerForDelegate(log).ToInt64(), "test");
            Directory.CreateDirectory(dir);
        }

        static void Receive(IntPtr line) {
            Lines.Add(Marshal.PtrToStringUni(line));
        }

        protected string MakeFile(string name, string text = "") {
            string path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose() {
            Directory.Delete(dir, true);
        }
    }
}
