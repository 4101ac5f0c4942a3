// Stand-in for the Windows service manager (System.ServiceProcess.ServiceController), which Mono
// does not implement on Linux. It keeps what WServiceStatus.Check uses: a service reads Running
// while a process of this machine has the service's name in its command line (case ignored, read
// from /proc), and Stopped otherwise.
using System;
using System.IO;
using System.Linq;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController : IDisposable
    {
        private readonly string name;

        public ServiceController(string name)
        {
            this.name = name;
        }

        public ServiceControllerStatus Status
        {
            get
            {
                return Directory.GetDirectories("/proc").Any(dir => CommandLine(dir).IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                    ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        private static string CommandLine(string dir)
        {
            try
            {
                return File.ReadAllText(Path.Combine(dir, "cmdline")).Replace('\0', ' ');
            }
            catch
            {
                return "";
            }
        }

        public void Dispose() { }
    }
}
