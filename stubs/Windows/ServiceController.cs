// Stand-in for the Windows service control manager (System.ServiceProcess): a service is the folder
// <stand-in root>/services/<name>/ holding binPath, start, failure and, while it runs, pid.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Windows;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class TimeoutException : Exception
    {
        public TimeoutException(string message)
            : base(message)
        {
        }
    }

    public class ServiceController
    {
        private const int SigTerm = 15;

        private ServiceController(string serviceName)
        {
            this.ServiceName = serviceName;
        }

        public string ServiceName { get; }

        /// <summary>
        /// Read afresh from the process on every access and limited to two states, whereas the real
        /// class caches its status until Refresh and also reports pending states.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get { return this.RunningProcessId() > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        internal string Folder
        {
            get { return StandInRoot.PathOf(Path.Combine("services", this.ServiceName)); }
        }

        public static ServiceController[] GetServices()
        {
            var services = StandInRoot.PathOf("services");
            return Directory.Exists(services)
                ? Directory.GetDirectories(services).Select(folder => new ServiceController(Path.GetFileName(folder))).ToArray()
                : Array.Empty<ServiceController>();
        }

        public void Start()
        {
            var binPath = File.ReadAllText(Path.Combine(this.Folder, "binPath")).Trim();
            if (!File.Exists(binPath) || File.ReadAllText(Path.Combine(this.Folder, "start")).Trim() == "disabled" || this.Status == ServiceControllerStatus.Running)
            {
                throw new InvalidOperationException($"Cannot start service {this.ServiceName}: its program is missing, it is disabled or it already runs.");
            }

            // The shell starts the program in the background, away from the caller's output, and prints its id.
            var startInfo = new ProcessStartInfo("/bin/sh") { RedirectStandardOutput = true };
            startInfo.ArgumentList.Add("-c");
            startInfo.ArgumentList.Add("\"$0\" </dev/null >/dev/null 2>&1 & echo $!");
            startInfo.ArgumentList.Add(binPath);
            using var shell = Process.Start(startInfo);
            File.WriteAllText(Path.Combine(this.Folder, "pid"), shell.StandardOutput.ReadToEnd().Trim());
            shell.WaitForExit();
        }

        public void Stop()
        {
            var processId = this.RunningProcessId();
            if (processId == 0)
            {
                throw new InvalidOperationException($"Cannot stop service {this.ServiceName}: it does not run.");
            }

            kill(processId, SigTerm);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var stopwatch = Stopwatch.StartNew();
            while (this.Status != desiredStatus)
            {
                if (stopwatch.Elapsed > timeout)
                {
                    throw new TimeoutException($"Service {this.ServiceName} did not reach {desiredStatus}.");
                }

                Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// The id of the service's process while it lives, 0 where it has ended or is a zombie.
        /// </summary>
        internal int RunningProcessId()
        {
            var pidFile = Path.Combine(this.Folder, "pid");
            if (!File.Exists(pidFile) || !int.TryParse(File.ReadAllText(pidFile).Trim(), out var processId))
            {
                return 0;
            }

            string text;
            try
            {
                text = File.ReadAllText($"/proc/{processId}/stat");
            }
            catch (IOException)
            {
                return 0;
            }

            return text.Substring(text.LastIndexOf(')') + 2, 1) == "Z" ? 0 : processId;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int sig);
    }
}
