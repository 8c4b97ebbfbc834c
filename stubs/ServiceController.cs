// Stand-in for System.ServiceProcess (Windows only; Mono's own throws NotImplementedException):
// a service controller that talks to the service control manager through advapi32.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.ServiceProcess {

    /// <summary>
    /// States of a service
    /// </summary>
    public enum ServiceControllerStatus {
        Stopped = 1, StartPending, StopPending, Running, ContinuePending, PausePending, Paused
    }

    /// <summary>
    /// A service of this computer, found by its name
    /// </summary>
    public class ServiceController {
        const uint SC_MANAGER_CONNECT = 0x1;
        const uint SERVICE_ALL_ACCESS = 0xF01FF;
        const int SERVICE_CONTROL_STOP = 1;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr OpenSCManagerW(string machineName, string databaseName, uint access);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr OpenServiceW(IntPtr scManager, string serviceName, uint access);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool StartServiceW(IntPtr service, int argc, IntPtr argv);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool ControlService(IntPtr service, int control, int[] status);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool QueryServiceStatus(IntPtr service, int[] status);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool CloseServiceHandle(IntPtr handle);

        readonly string name;

        /// <summary>
        /// The service of the given name
        /// </summary>
        public ServiceController(string name) {
            this.name = name;
        }

        /// <summary>
        /// Start the service
        /// </summary>
        public void Start() {
            Call("start", service => StartServiceW(service, 0, IntPtr.Zero));
        }

        /// <summary>
        /// Stop the service
        /// </summary>
        public void Stop() {
            Call("stop", service => ControlService(service, SERVICE_CONTROL_STOP, new int[7]));
        }

        /// <summary>
        /// Wait until the service is in the given state; TimeoutException past the timeout
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout) {
            DateTime end = DateTime.UtcNow + timeout;
            int[] status = new int[7];
            for (;;) {
                Call("query", service => QueryServiceStatus(service, status));
                if (status[1] == (int)desiredStatus) {
                    return;
                }
                if (DateTime.UtcNow > end) {
                    throw new TimeoutException("Service " + name + " did not reach " + desiredStatus);
                }
                Thread.Sleep(100);
            }
        }

        void Call(string verb, Func<IntPtr, bool> action) {
            IntPtr scManager = OpenSCManagerW(null, null, SC_MANAGER_CONNECT);
            IntPtr service = OpenServiceW(scManager, name, SERVICE_ALL_ACCESS);
            try {
                if (service == IntPtr.Zero || !action(service)) {
                    throw new InvalidOperationException("Cannot " + verb + " service " + name, new Win32Exception());
                }
            } finally {
                CloseServiceHandle(service);
                CloseServiceHandle(scManager);
            }
        }
    }
}
