using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using WelmeTor;

/// <summary>
/// An example setup host: it creates the session with its own log function, then runs a few setup steps
/// </summary>
class Program {
    // The host's log function, a delegate of Session's own type, kept while the session lives
    static Delegate log;

    static void PrintLog(IntPtr line) {
        Console.WriteLine("log: " + Marshal.PtrToStringUni(line));
    }

    static int Main(string[] args) {
        if (args.Length < 3) {
            Console.WriteLine("usage: Example.exe <folder to pack> <target folder, such as [LocalAppDataFolder]Example> <program> [arguments]");
            return 2;
        }
        Type clrLog = typeof(Session).GetNestedType("ClrLog", BindingFlags.NonPublic);
        log = Delegate.CreateDelegate(clrLog, typeof(Program).GetMethod("PrintLog", BindingFlags.NonPublic | BindingFlags.Static));
        Session session = new Session(Marshal.GetFunctionPointerForDelegate(log).ToInt64(), string.Join(" ", args));
        string target = args[1].TrimEnd('\\', '/');
        string zip = Path.Combine(Path.GetTempPath(), "welmetor-example.zip");
        try {
            Zip.PackingZIP(args[0], zip);
            Sib.DeleteDir(target, true);
            Zip.ExpandZIP(zip, target);
            Sib.RegWrite(@"HKCU\Software\WelmeTor\Example\Target", target);
            Sib.CreateShortcut(target + "\\program.lnk", args[2], args.Length > 3 ? args[3] : null, target, "Example program");
            Sib.ExecuteProcess(args[2], args.Length > 3 ? args[3] : null);
        } catch (ActionFailureException e) {
            session.Log("setup failed: " + e.Message);
            return 1;
        } finally {
            File.Delete(zip);
        }
        ActionResult result = session.LastActionResult;
        Console.WriteLine("{0}: exit code {1}, output:{2}", result.ActionName, result.ExitCode, result.Out);
        return 0;
    }
}
