using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace WelmeTor {

    /// <summary>
    /// Windows services, through the service control manager
    /// </summary>
    public static class ServiceInstaller {
        const uint SC_MANAGER_ALL_ACCESS = 0xF003F;
        const uint SERVICE_ALL_ACCESS = 0xF01FF;
        const uint SERVICE_WIN32_OWN_PROCESS = 0x10;
        const uint SERVICE_AUTO_START = 2;
        const uint SERVICE_ERROR_NORMAL = 1;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr OpenSCManagerW(string machineName, string databaseName, uint access);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr CreateServiceW(IntPtr scManager, string serviceName, string displayName, uint access, uint serviceType,
            uint startType, uint errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies,
            string serviceStartName, string password);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool StartServiceW(IntPtr service, int argc, IntPtr argv);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool CloseServiceHandle(IntPtr handle);

        /// <summary>
        /// Install fileName as a service of its own process that starts automatically, and start it
        /// </summary>
        public static void InstallAndStart(string serviceName, string displayName, string fileName) {
            IntPtr scManager = OpenSCManagerW(null, null, SC_MANAGER_ALL_ACCESS);
            if (scManager == IntPtr.Zero) {
                throw new Win32Exception();
            }
            try {
                IntPtr service = CreateServiceW(scManager, serviceName, displayName, SERVICE_ALL_ACCESS, SERVICE_WIN32_OWN_PROCESS,
                    SERVICE_AUTO_START, SERVICE_ERROR_NORMAL, fileName, null, IntPtr.Zero, null, null, null);
                if (service == IntPtr.Zero) {
                    throw new Win32Exception();
                }
                try {
                    if (!StartServiceW(service, 0, IntPtr.Zero)) {
                        throw new Win32Exception();
                    }
                } finally {
                    CloseServiceHandle(service);
                }
            } finally {
                CloseServiceHandle(scManager);
            }
        }
    }
}
