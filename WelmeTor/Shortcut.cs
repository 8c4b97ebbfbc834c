using System;
using System.IO;
using System.Text;

namespace WelmeTor {

    /// <summary>
    /// Windows shell link (.lnk) files, written in the Shell Link Binary File Format
    /// </summary>
    public static class Shortcut {
        const int HeaderSize = 0x4C;
        const int LinkInfoHeaderSize = 0x1C;
        const int VolumeIdSize = 0x11;
        const uint HasLinkInfo = 0x02, IsUnicode = 0x80;

        /// <summary>
        /// Write a shortcut to targetPath into fileName; the optional strings are left out when null or empty
        /// </summary>
        public static void Create(string fileName, string targetPath, string arguments, string workingDirectory, string description, string iconLocation, int? iconIndex) {
            // StringData in the format's order, their flags from HasName (0x04) on:
            // NAME_STRING, RELATIVE_PATH (not written), WORKING_DIR, COMMAND_LINE_ARGUMENTS, ICON_LOCATION
            string[] strings = { description, null, workingDirectory, arguments, iconLocation };
            uint flags = HasLinkInfo | IsUnicode;
            for (int i = 0; i < strings.Length; i++) {
                if (!string.IsNullOrEmpty(strings[i])) {
                    flags |= 0x04u << i;
                }
            }
            byte[] localBasePath = Encoding.Default.GetBytes(targetPath + "\0");
            int localBasePathOffset = LinkInfoHeaderSize + VolumeIdSize;
            using (BinaryWriter w = new BinaryWriter(File.Create(fileName))) {
                // ShellLinkHeader
                w.Write(HeaderSize);
                w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                w.Write(flags);
                w.Write(new byte[32]);  // file attributes, creation, access and write times, file size
                w.Write(iconIndex ?? 0);
                w.Write(1);  // show command: SW_SHOWNORMAL
                w.Write(new byte[12]);  // hot key, reserved
                // LinkInfo: a VolumeID of a fixed drive and the target as LocalBasePath
                w.Write(localBasePathOffset + localBasePath.Length + 1);
                w.Write(LinkInfoHeaderSize);
                w.Write(1);  // VolumeIDAndLocalBasePath
                w.Write(LinkInfoHeaderSize);
                w.Write(localBasePathOffset);
                w.Write(0);  // no CommonNetworkRelativeLink
                w.Write(localBasePathOffset + localBasePath.Length);
                w.Write(VolumeIdSize);
                w.Write(3);  // DRIVE_FIXED
                w.Write(0);  // drive serial number
                w.Write(0x10);  // volume label offset: the empty label that follows
                w.Write((byte)0);
                w.Write(localBasePath);
                w.Write((byte)0);  // empty CommonPathSuffix
                foreach (string s in strings) {
                    if (!string.IsNullOrEmpty(s)) {
                        w.Write((ushort)s.Length);
                        w.Write(Encoding.Unicode.GetBytes(s));
                    }
                }
                w.Write(0);  // terminal block
            }
        }
    }
}
