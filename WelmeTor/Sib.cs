using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.JScript;
using System.Diagnostics;

using System.Runtime.InteropServices;

using System.IO;
using System.Drawing;
using Microsoft.Win32;
using System.ServiceProcess;
using System.DirectoryServices;
using System.Security.Principal;

namespace WelmeTor {

    public class Sib {
        #region create absent (setup steps)


        /// <summary>
        /// Create a directory. If the directory exists no exception is thrown
        /// </summary>
        /// <param name="name">Name of the directory to be created</param>
        public static void CreateDir(string name) {
            name = Tools.ExpandPath(name);
            CaProxy.Log("create dir: " + name);
            try {
                Directory.CreateDirectory(name);
            } catch (Exception e) {
                throw new ActionFailureException(e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message);
            }
        }

        /// <summary>
        /// Install a folder tree into a target folder
        /// </summary>
        /// <param name="targetPath"></param>
        public static void InstallFiles(string targetPath, string sourcePath) {
            targetPath = Tools.ExpandFolders( targetPath);
            CaProxy.Log("install files to " + targetPath);
            if (string.IsNullOrEmpty(sourcePath)) {
                sourcePath = Directory.GetCurrentDirectory();
            }
            try {
                Directory.CreateDirectory(targetPath); // create if absent

                
                    DirectoryInfo root = new DirectoryInfo(sourcePath);
                    InstallDirFiles(root, targetPath);
                 
            } catch (Exception e) {
                throw new ActionFailureException(e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message);
            }
        }

        internal static void InstallDirFiles(DirectoryInfo dir, string targetPath) {
            foreach (FileInfo file in dir.GetFiles()) {
                string finame = Path.Combine(targetPath, file.Name);
                CaProxy.Log("install: " + finame);
               
                File.Delete(finame);
                file.MoveTo(finame);
            }
            foreach (DirectoryInfo subdir in dir.GetDirectories()) {
                string subdirname = Path.Combine(targetPath, subdir.Name);
                CaProxy.Log("create dir: " + subdirname);
                Directory.CreateDirectory(subdirname);
                
                InstallDirFiles(subdir, subdirname);
                
            }
        }


        /// <summary>
        /// Install a file into a given folder, delete target file if exists
        /// </summary>
        /// <param name="fileName">
        /// Name of the file to be installed
        /// </param>
        /// <param name="targetPath">
        /// Target folder
        /// </param>
        /// <param name="targetFileName">
        /// Optional new file name. It is a pure file name (no path included)
        /// If null, the fileName is used
        /// </param>
        public static void InstallFile(string fileName, string targetPath, string targetFileName = null) {
            targetPath = Tools.ExpandPath(targetPath);
            CaProxy.Log("install: " + targetPath);
            if (!Directory.Exists(targetPath)) {
                throw new ActionFailureException("Directory not exists " + targetPath);
            }
            if (string.IsNullOrEmpty(targetFileName)) {
                targetPath = Path.Combine(targetPath, Path.GetFileName(fileName));
            } else {
                targetPath = Path.Combine(targetPath, targetFileName);
            }
            try {
                File.Delete(targetPath);
                File.Move(fileName, targetPath);
            } catch (Exception e) {
                throw new ActionFailureException(e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message);
            }
        }


        #endregion

        #region delete

        /// <summary>
        /// Delete a file
        /// </summary>
        /// <param name="targetPath">Name of file to be deleted</param>
        public static void DeleteFile(string targetPath) {
            targetPath = Tools.ExpandPath(targetPath);
            CaProxy.Log("delete " + targetPath);
            try {
                File.Delete(targetPath);
            } catch (Exception) {
            }
        }
        /// <summary>
        /// Delete directory
        /// </summary>
        /// <param name="targetPath">Name of directory to be deleted</param>
        /// <param name="recursive">if true, all files and subdirs will be deleted</param>
        public static void DeleteDir(string targetPath, bool recursive = false) {
            if (Tools.IsSystemFolder(targetPath)) {
                return;
            }

            CaProxy.Log("delete dir " + targetPath);
            targetPath = Tools.ExpandPath(targetPath);
            try {
                Directory.Delete(targetPath, recursive);
            } catch (Exception) {
            }
        }

        #endregion

        #region create shortcut
        public static void CreateShortcut(
            string fileName, string targetPath, string arguments=null, string workingDirectory=null, string description=null
            ) {
            fileName = Tools.ExpandPath(fileName);
            targetPath = Tools.ExpandPath(targetPath);
            arguments = Tools.ExpandPath(arguments);

            workingDirectory = Tools.ExpandPath(workingDirectory);
            CaProxy.Log("create shortcut " + fileName);
            try {
                Shortcut.Create(fileName, targetPath, arguments, workingDirectory, description,null,null);
            } catch (Exception e) {
                throw new ActionFailureException(e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message);
            }
        }
        #endregion


        #region registry


        /// <summary>
        /// Writes to registry, creates all non-existing keys
        /// </summary>
        /// <param name="keyPath">String of the form: hive\\key\\.....\\[value]\\ where the last part is optional</param>
        /// <param name="value">value to be written. 
        /// If value paremeter is not present of null, the key is created and empty string is written to its default value
        /// </param>
        public static void RegWrite(string keyPath, object value=null) {
            if (string.IsNullOrEmpty(keyPath)) {
                return;
            }
            keyPath = keyPath.ExpandRegHive();
            keyPath = Tools.ExpandFolders(keyPath);
            if (value != null &&  value as string != "") {
                if (value is string) {
                    value = Tools.ExpandFolders((string)value);
                }
                string valuename = keyPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault<string>();
                if (String.IsNullOrEmpty(valuename)) {
                    throw new ActionFailureException("Invalid reg key "+keyPath);
                }
                string keyname = keyPath.Remove(keyPath.LastIndexOf("\\" + valuename, StringComparison.Ordinal), valuename.Length + 1);
                try {
                    Registry.SetValue(keyname, valuename, value);
                } catch (Exception e) {
                    throw new ActionFailureException(e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message);
                }

            } else {
                try {
                    Registry.SetValue(keyPath, "", null, RegistryValueKind.String);
                } catch (ArgumentNullException) {

                }

            }
        }
        public static void RegWrite64(string keyPath, object value = null) {
            if (string.IsNullOrEmpty(keyPath)) {
                return;
            }
            keyPath = Tools.ExpandFolders(keyPath.ExpandRegHive());
            string valuename = null;
            if (value != null && value as string != "") {
                if (value is string) {
                    value = Tools.ExpandFolders((string)value);
                }
                valuename = keyPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault<string>();
                keyPath = keyPath.Remove(keyPath.LastIndexOf("\\" + valuename, StringComparison.Ordinal), valuename.Length + 1);
            }
            try {
                string subKey;
                using (RegistryKey hive = keyPath.OpenBaseKey(RegistryView.Registry64, out subKey))
                using (RegistryKey key = hive.CreateSubKey(subKey)) {
                    if (valuename != null) {
                        key.SetValue(valuename, value);
                    }
                }
            } catch (Exception e) {
                throw new ActionFailureException(e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message);
            }
        }


        /// <summary>
        /// delete registry key and all its values and subkeys
        /// </summary>
        /// <param name="keyPath">key path like hive\\keyname\\...\\keyname</param>
        public static void RegDeleteKey(string keyPath) {
            try {
                keyPath.DeleteKey(false);
            } catch (Exception e) {
                throw new ActionFailureException(e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message);
            }
        }
        /// <summary>
        /// delete registry value
        /// </summary>
        /// <param name="valPath">value path  like hive\\keyname\\...\\keyname\\value</param>
        public static void RegDeleteValue(string valPath) {
            try {
                valPath.DeleteValue(false);
            } catch (Exception e) {
                throw new ActionFailureException(e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message);
            }
        }
        #endregion

        #region fonts

        public static void RegisterFont(string fontPath) {
            fontPath = Tools.ExpandPath(fontPath);
            CaProxy.Log("register font " + fontPath);
            if (!File.Exists(fontPath)) {
                throw new ActionFailureException("Font file not exists " + fontPath);
            }
            try {
                SystemTools.RegisterFont(fontPath);
            } catch (Exception e) {
                throw new ActionFailureException(e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message);
            }

        }




            #endregion

            #region process and services

            public static void KillProcess(string name) {
            try {
                Process[] proc = Process.GetProcessesByName(name);
                for (int i = 0; i < proc.Length; i++) {
                    proc[i].Kill();
                }
            } catch (Exception) {

            }
        }



        public static void InstallService(string serviceName, string displayName, string fileName) {
            fileName = Tools.ExpandPath(fileName);
            CaProxy.Log("install service " + fileName);
            if (!File.Exists(fileName)) {
                throw new ActionFailureException("Service file not exists " + fileName);
            }
            try {
                ServiceInstaller.InstallAndStart(serviceName, displayName, fileName);
            } catch (Exception e) {
                throw new ActionFailureException(e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message);
            }
        }

        public static void StartService(string serviceName, int timeoutMilliseconds = 5000) {
            CaProxy.Log("start service " + serviceName);
            try {
                
                ServiceController service = new ServiceController(serviceName);
                var timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            } catch (Exception e) {
                throw new ActionFailureException(e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message);
            }

        }

        public static void StopService(string serviceName, int timeoutMilliseconds  = 5000) {
            CaProxy.Log("stop service " + serviceName);
            try {
                ServiceController service = new ServiceController(serviceName);
                var timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            } catch (Exception e) {
                throw new ActionFailureException(e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message);
            }
        }

        /// <summary>
        /// Start an executable and return immediately whithout waiting for process completion
        /// Console output is not captured; ActionResult.ExitCode is 259 (still active)
        /// 
        /// This is useful when we need to launch some process as if by double click or launch an installer and finish the main MSI
        /// </summary>
        /// <param name="filename">Name of file to be started with full pat</param>
        /// <param name="args">Optional arguments</param>
        public static ActionResult ExecuteProcessNoWait(string filename, string args=null) {
            string errors = "";
            filename = Tools.ExpandPath(filename);
            args = Tools.ExpandPath(args);
            CaProxy.Log("start: " + filename + " " + args);
            Process process = new Process();            
            var startInfo = new ProcessStartInfo();
            startInfo.FileName= filename;            
            startInfo.Arguments = args;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;            
            process.StartInfo = startInfo;

            try {
                process.Start();
                
            } catch (Exception e) {
                errors = e.Message;
                CaProxy.Log("ExecuteProcessNoWait failed: "+errors );
            }
            return CaProxy.AddActionResult(new ActionResult("ExecuteProcessNoWait", 259, "", errors));
        }

        /// <summary>
        /// Start an executable, wait for process completion and capture console outputs
        /// Console output is redirected to ActionResult.Out and Process exit code is returned in ActionResult.ExitCode
        /// When the build script is later run, the console output is available under LR_x_OUT variable and exit code under LR_x_CODE, where x = numeric index of ExecuteProcess - console app can be run only as an action step
        /// 
        /// Example of usage:
        /// ExecuteProcess("cmd.exe", "/C attrib.exe -R asistent.dat" );                                        LR_0_CODE and LR_0_OUT
        /// </summary>
        /// <param name="filename">Name of file to be started with full pat</param>
        /// <param name="args">Optional arguments</param>
        /// <param name="encoding">Optionaly define encoding of stdout and stderr. If ommited, the default console encoding is used</param>
        public static ActionResult ExecuteProcess(string filename, string args=null, Encoding encoding = null) {
            string errors="";
            string output="";
            int result=0;
            filename = Tools.ExpandPath(filename);
            args = Tools.ExpandPath(args);
            CaProxy.Log("start: " + filename + " " + args);
            Process process = new Process();
            var startInfo = new ProcessStartInfo();
            startInfo.FileName = filename;
            startInfo.Arguments = args;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.UseShellExecute= false;
            startInfo.CreateNoWindow= true;
            startInfo.StandardOutputEncoding = encoding;
            startInfo.StandardErrorEncoding = encoding;

            process.StartInfo = startInfo;

            process.OutputDataReceived += (sender, e) => {
                if (!String.IsNullOrEmpty(e.Data)) {
                    CaProxy.Log(e.Data);
                    output += "\n" + e.Data; // capture output, for ActionResult
                }
            };
            try {
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();
                result = process.ExitCode;
                CaProxy.Log( "process exited: " + result.ToString());
            } catch (Exception e) {
                errors = e.Message;
                CaProxy.Log("ExecuteProcess failed: " + errors);
            }
            return CaProxy.AddActionResult(new ActionResult("ExecuteProcess",result, output, errors));
        }

        static void Process_OutputDataReceived(object sender, DataReceivedEventArgs e) {
            CaProxy.Log(e.Data);
        }

        public static void Wallpaper(string FileWallpaper)
        {
            FileWallpaper = Tools.ExpandPath(FileWallpaper);
            CaProxy.Log("Wallpaper file " + FileWallpaper);
            if (!File.Exists(FileWallpaper))
            {
                throw new ActionFailureException(" file not exists " + FileWallpaper);
            }
            try
            {
                LibWallpaper.Set(FileWallpaper , LibWallpaper.Style.Stretched );
                
            }
            catch (Exception e)
            {
                throw new ActionFailureException(e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message);
            }

        }
        #endregion


    }

    #region interface utils

    


    public class Tools {
        static public Dictionary<string, string> SysFolders;
        

        public static string ExpandPath(string path) {
            if (String.IsNullOrEmpty(path)) {
                return path;
            }
            path = Environment.ExpandEnvironmentVariables(path);
            path = Tools.ExpandFolders(path);
            return path;
        }

        public static bool IsSystemFolder(string path) {
            if (String.IsNullOrEmpty(path)) {
                return false;
            }
            if (SysFolders == null) {
                LoadFolders();
            }
            path = ExpandPath(path);
            path = path.ToLower().Trim( new char[] { '\\','"'} );
            foreach (KeyValuePair<string, string> kv in SysFolders) {
                string syspath = kv.Value.ToLower().Trim(new char[] { '\\', '"' });
                if (path == syspath) {
                    return true;
                }
            }
            return false;
        }



        public static string ExpandFolders(string path) {
            if (String.IsNullOrEmpty(path)) {
                return path;
            }
            if (SysFolders == null) {
                LoadFolders();
            }
            foreach (KeyValuePair<string, string> kv in SysFolders) {
                path = path.Replace("[" + kv.Key + "]\\", kv.Value+"\\").Replace("["+kv.Key+"]", kv.Value + "\\");
            }
            return path;
        }

        public static void LoadFolders() {
            SysFolders = new Dictionary<string, string>();
            SysFolders.Add("DesktopFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_COMMON_DESKTOPDIRECTORY));
            SysFolders.Add("FavoritesFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_COMMON_FAVORITES));
            SysFolders.Add("FontsFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_FONTS));
            SysFolders.Add("TemplateFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_COMMON_TEMPLATES));
            SysFolders.Add("LocalAppDataFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_LOCAL_APPDATA));
            SysFolders.Add("MyPicturesFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_MYPICTURES));
            SysFolders.Add("ProgramMenuFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_COMMON_PROGRAMS));
            SysFolders.Add("RecentFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_RECENT));
            SysFolders.Add("SendToFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_SENDTO));
            SysFolders.Add("StartMenuFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_COMMON_STARTMENU));
            SysFolders.Add("StartupFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_COMMON_ALTSTARTUP));
            SysFolders.Add("AdminToolsFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_COMMON_ADMINTOOLS));
            SysFolders.Add("PersonalFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_PERSONAL));
            SysFolders.Add("ProgramFilesFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_PROGRAM_FILES));
            SysFolders.Add("ProgramFiles64Folder", Environment.GetEnvironmentVariable("ProgramW6432") ?? "");
            SysFolders.Add("AppDataFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_APPDATA));
            SysFolders.Add("NetHoodFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_NETHOOD));
            SysFolders.Add("CommonAppDataFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_COMMON_APPDATA));
            SysFolders.Add("CommonFilesFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_PROGRAM_FILES_COMMON));
            SysFolders.Add("CommonFiles64Folder", Environment.GetEnvironmentVariable("CommonProgramW6432") ?? "");
            SysFolders.Add("SystemFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_SYSTEMX86));
            SysFolders.Add("System64Folder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_SYSTEM));
            SysFolders.Add("WindowsFolder", SystemTools.GetFolderPath(SystemTools.SpecialFolderCSIDL.CSIDL_WINDOWS));
            
        }


        #region system stuff

        public static string GetComputerID() {
            string result = "";
            try {
                DirectoryEntry machine = new DirectoryEntry(String.Format("WinNT://{0},Computer", Environment.MachineName));
                if (machine == null) {
                    return result;
                }
                DirectoryEntry admGroup = machine.Children.Cast<DirectoryEntry>().First();
                if (admGroup == null) {
                    return result;
                }
                byte[] sid = (byte[])admGroup.InvokeGet("objectSID");
                SecurityIdentifier secID = new SecurityIdentifier(sid, 0);
                result = secID.AccountDomainSid.ToString();
            } catch (Exception) {
            }
            if (result == "") {
                return result;
            }
            return GetStringSha256Hash(result);
        }


        static string GetStringSha256Hash(string text) {
            if (String.IsNullOrEmpty(text)) {
                return null;
            }
            using (var sha = new System.Security.Cryptography.SHA256Managed()) {
                byte[] textData = System.Text.Encoding.UTF8.GetBytes(text);
                byte[] hash = sha.ComputeHash(textData);
                return BitConverter.ToString(hash).Replace("-", String.Empty);
            }
        }
        #endregion
    }
    #endregion



}
