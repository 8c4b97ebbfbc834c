/*
 * Unpacks a ZIP archive into a folder and packs a folder into a ZIP archive, both logging through
 * CaProxy and using the cp866 code page for entry names. Unpacking checks each entry's resolved
 * path against the target folder before extracting it, and stops at the first entry that falls
 * outside. Any failure in either direction surfaces as an ActionFailureException carrying the
 * original message.
 */
using System;
using System.IO;
using System.Text;
using Ionic.Zip;

namespace WelmeTor
{
    /// <summary>
    /// Zip.ExpandZIP: Распаковка ZIP-архива.
    /// Zip.PackingZIP: Упаковка ZIP-архива.
    /// </summary>
    public class Zip
    {
        public static void ExpandZIP(
            string path_zip,
            string dir_path)
        {
            dir_path = Tools.ExpandPath(dir_path);

            CaProxy.Log("Expand ZIP " + path_zip + " to " + dir_path);

            // Проверить наличие исходного файла.

            if (!File.Exists(path_zip))
            {
                throw new ActionFailureException("file not exists " + path_zip);
            }
            
            // Распаковка архива.
            
            try
            {
                // An empty target means the current directory, resolved to an absolute path so
                // entry paths can be compared against it.
                string base_full = Path.GetFullPath(
                    string.IsNullOrEmpty(dir_path) ? "." : dir_path);

                using (ZipFile zip = ZipFile.Read(path_zip,
                    new ReadOptions { Encoding = Encoding.GetEncoding("cp866") }))
                {
                    foreach (ZipEntry zip_e in zip)
                    {
                        if (!IsInsideFolder(base_full, zip_e.FileName))
                        {
                            throw new ActionFailureException(
                                "entry outside target folder " + zip_e.FileName);
                        }
                        zip_e.Extract(dir_path);
                    }
                }
            }
            catch (Exception e)
            {
                // Also catches the ActionFailureException thrown above, rewrapping it with its
                // message unchanged.
                throw new ActionFailureException(
                    e.InnerException != null
                    ? e.Message + " " + e.InnerException.Message
                    : e.Message);
            }
        }
        
        private static bool IsInsideFolder(string base_full, string entry_name)
        {
            char sep = Path.DirectorySeparatorChar;
            // GetFullPath folds ".." segments, so with base C:\out the entry "../x.txt" resolves
            // to C:\x.txt and is rejected, while "a/b.txt" gives C:\out\a\b.txt.
            string target = Path.GetFullPath(Path.Combine(base_full, entry_name));
            string root = base_full.TrimEnd(sep, Path.AltDirectorySeparatorChar);
            // Appending the separator keeps a sibling such as C:\outside from passing as inside
            // C:\out; comparison ignores case.
            return string.Equals(target.TrimEnd(sep, Path.AltDirectorySeparatorChar), root, StringComparison.OrdinalIgnoreCase)
                || target.StartsWith(root + sep, StringComparison.OrdinalIgnoreCase);
        }

        public static void PackingZIP(
            string dir_path,
            string path_zip)
        {
            CaProxy.Log("Packing ZIP " + dir_path + " to " + path_zip);
            
            // Упаковка архива.
            
            try
            {
                using (ZipFile zip = new ZipFile(
                    System.Text.Encoding.GetEncoding("cp866")))
                {
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                    // Unlike ExpandZIP, dir_path is used as given, without Tools.ExpandPath.
                    zip.AddDirectory(dir_path);
                    zip.Save(path_zip);
                }
            }
            catch (Exception e)
            {
                throw new ActionFailureException(
                    e.InnerException != null
                    ? e.Message + " " + e.InnerException.Message
                    : e.Message);
            }
        }
    }
}
