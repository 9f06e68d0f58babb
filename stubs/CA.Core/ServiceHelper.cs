// Stand-in for the product's CA.Core library: stops and kills Windows services.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using Axis.Core.Logging;
using CA.Core.Processes;

namespace CA.Core.ServerProcess
{
    public static class ServiceHelper
    {
        private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Gets the service of that name, null where there is none.
        /// </summary>
        public static ServiceController GetService(string serviceName)
        {
            return ServiceController.GetServices().FirstOrDefault(service => service.ServiceName == serviceName);
        }

        /// <summary>
        /// Stops the service and waits for it.
        /// </summary>
        /// <returns>False where it failed or did not stop in time.</returns>
        public static bool StopService(ServiceController service)
        {
            try
            {
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, StopTimeout);
                return true;
            }
            catch (Exception e) when (e is InvalidOperationException || e is System.ServiceProcess.TimeoutException)
            {
                Log.Warn("Unable to stop service {0}: {1}", service.ServiceName, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Kills the service's process and waits for the service to stop.
        /// </summary>
        /// <returns>False where it failed or did not stop in time.</returns>
        public static bool KillService(ServiceController service)
        {
            var query = string.Format(CultureInfo.InvariantCulture, "SELECT ProcessId FROM Win32_Service WHERE Name = '{0}'", service.ServiceName.Replace("'", "\\'", StringComparison.Ordinal));

            try
            {
                using var searcher = new ManagementObjectSearcher(query);
                using var services = searcher.Get();
                foreach (var processId in services.Select(wmiService => Convert.ToInt32(wmiService["ProcessId"], CultureInfo.InvariantCulture)).Where(id => id != 0))
                {
                    Log.Info("Killing process {0} of service {1}", processId, service.ServiceName);
                    using var process = Process.GetProcessById(processId);
                    process.Kill();
                }

                service.WaitForStatus(ServiceControllerStatus.Stopped, StopTimeout);
                return true;
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is ManagementException || e is System.ServiceProcess.TimeoutException)
            {
                Log.Error("Unable to kill service {0}: {1}", service.ServiceName, e.Message);
                return false;
            }
        }
    }

    public static class RecoveryActions
    {
        public static readonly string Restart = "restart";

        public static readonly string None = string.Empty;

        /// <summary>
        /// Sets what the service control manager does on the service's first, second and later failures.
        /// </summary>
        public static void Set(string first, string second, string subsequent, string serviceName)
        {
            ProcessHelper.Exec("sc.exe", string.Format(
                CultureInfo.InvariantCulture,
                "failure \"{0}\" reset= 86400 actions= {1}/60000/{2}/60000/{3}/60000",
                serviceName,
                first,
                second,
                subsequent));
        }
    }
}
