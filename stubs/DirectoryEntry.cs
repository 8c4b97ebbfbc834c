// Stand-in for System.DirectoryServices (Windows only; Mono's own knows only LDAP): the WinNT provider's
// computer, whose one child is the local administrator account, its SID made from /etc/machine-id.
using System.Collections;
using System.IO;
using System.Security.Principal;

namespace System.DirectoryServices {

    /// <summary>
    /// An object of the WinNT directory: WinNT://name,Computer or its administrator account
    /// </summary>
    public class DirectoryEntry {
        readonly string path;

        /// <summary>
        /// The object at the given path
        /// </summary>
        public DirectoryEntry(string path) {
            this.path = path;
        }

        /// <summary>
        /// The computer's accounts: its administrator
        /// </summary>
        public IEnumerable Children {
            get {
                return new[] { new DirectoryEntry(path.Substring(0, path.LastIndexOf(',')) + "/Administrator,User") };
            }
        }

        /// <summary>
        /// A property of the object; objectSID of an account is its SID in binary form
        /// </summary>
        public object InvokeGet(string propertyName) {
            if (propertyName != "objectSID" || !path.EndsWith(",User")) {
                throw new NotSupportedException(propertyName + " of " + path);
            }
            string machineId = File.ReadAllText("/etc/machine-id").Trim();
            SecurityIdentifier sid = new SecurityIdentifier(string.Format("S-1-5-21-{0}-{1}-{2}-500",
                Convert.ToUInt32(machineId.Substring(0, 8), 16), Convert.ToUInt32(machineId.Substring(8, 8), 16),
                Convert.ToUInt32(machineId.Substring(16, 8), 16)));
            byte[] binary = new byte[sid.BinaryLength];
            sid.GetBinaryForm(binary, 0);
            return binary;
        }
    }
}
