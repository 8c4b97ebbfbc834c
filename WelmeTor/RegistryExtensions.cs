using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace WelmeTor {

    /// <summary>
    /// Registry paths written as strings: hive\key\...\key[\value], the hive by its short or full name
    /// </summary>
    public static class RegistryExtensions {
        static readonly Dictionary<string, string> ShortHives = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            { "HKLM", "HKEY_LOCAL_MACHINE" }, { "HKCU", "HKEY_CURRENT_USER" }, { "HKCR", "HKEY_CLASSES_ROOT" },
            { "HKU", "HKEY_USERS" }, { "HKCC", "HKEY_CURRENT_CONFIG" }
        };
        static readonly Dictionary<string, RegistryHive> Hives = new Dictionary<string, RegistryHive>(StringComparer.OrdinalIgnoreCase) {
            { "HKEY_LOCAL_MACHINE", RegistryHive.LocalMachine }, { "HKEY_CURRENT_USER", RegistryHive.CurrentUser },
            { "HKEY_CLASSES_ROOT", RegistryHive.ClassesRoot }, { "HKEY_USERS", RegistryHive.Users },
            { "HKEY_CURRENT_CONFIG", RegistryHive.CurrentConfig }
        };

        /// <summary>
        /// Turn a short hive name (HKLM, HKCU, HKCR, HKU, HKCC) at the start of a key path into its full name
        /// </summary>
        public static string ExpandRegHive(this string keyPath) {
            int end = keyPath.IndexOf('\\');
            string hive;
            if (end > 0 && ShortHives.TryGetValue(keyPath.Substring(0, end), out hive)) {
                return hive + keyPath.Substring(end);
            }
            return keyPath;
        }

        /// <summary>
        /// Open the hive of a key path in the given registry view; subKey is the rest of the path
        /// </summary>
        internal static RegistryKey OpenBaseKey(this string keyPath, RegistryView view, out string subKey) {
            string[] parts = keyPath.ExpandRegHive().Split(new char[] { '\\' }, 2);
            RegistryHive hive;
            if (!Hives.TryGetValue(parts[0], out hive)) {
                throw new ArgumentException("Invalid registry hive " + parts[0]);
            }
            subKey = parts.Length > 1 ? parts[1].Trim('\\') : "";
            return RegistryKey.OpenBaseKey(hive, view);
        }

        /// <summary>
        /// Delete a key with all its values and subkeys
        /// </summary>
        public static void DeleteKey(this string keyPath, bool throwOnMissing) {
            string subKey;
            using (RegistryKey hive = keyPath.OpenBaseKey(RegistryView.Default, out subKey)) {
                hive.DeleteSubKeyTree(subKey, throwOnMissing);
            }
        }

        /// <summary>
        /// Delete a value: the last part of the path is the value, the part before it its key
        /// </summary>
        public static void DeleteValue(this string valPath, bool throwOnMissing) {
            string keyPath = valPath.TrimEnd('\\');
            int end = keyPath.LastIndexOf('\\');
            string keyName = keyPath.Substring(0, end);
            string subKey;
            using (RegistryKey hive = keyName.OpenBaseKey(RegistryView.Default, out subKey))
            using (RegistryKey key = hive.OpenSubKey(subKey, true)) {
                if (key != null) {
                    key.DeleteValue(keyPath.Substring(end + 1), throwOnMissing);
                } else if (throwOnMissing) {
                    throw new ArgumentException("Registry key not exists " + keyName);
                }
            }
        }
    }
}
