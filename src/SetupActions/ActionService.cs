/*
 * Manages the Windows service whose name is the product name held in the settings service, so
 * IProductInformation must be registered before any member is used. It starts the service with
 * retries and stops it with a fallback to killing the process. It creates and deletes the service
 * through sc.exe and changes its start mode through WMI. Recovery options are set after creation.
 * They are also cleared around a forced kill and then restored to restart.
 */
using Axis.Core.Logging;
using CA.Core.ApplicationSettings;
using CA.Core.Processes;
using CA.Core.ServerProcess;
using System;
using System.Globalization;
using System.Management;
using System.ServiceProcess;
using System.Threading;

namespace SetupActions
{
    public static class ActionService
    {
        /// <summary>
        /// Looks the service up again on every access, so each use reflects the current installed
        /// state. The lookup can yield null when the service is not installed.
        /// </summary>
        private static ServiceController AcsService
        {
            get { return ServiceHelper.GetService(SettingsService.Get<IProductInformation>().ProductName); }
        }

        /// <summary>
        /// Tries to start the service up to three times, waiting 500 ms after each
        /// InvalidOperationException. Any other non-fatal exception is logged and rethrown.
        /// </summary>
        public static bool Start()
        {
            var service = AcsService;

            if (service == null)
            {
                return false;
            }

            const int maxTriesCount = 3;

            for (int count = 0; count < maxTriesCount; count++)
            {
                try
                {
                    service.Start();
                }
                catch (InvalidOperationException e)
                {
                    // The error is logged and false returned only on the third failure. The
                    // earlier failures only warn and retry.
                    if (count == maxTriesCount - 1)
                    {
                        Log.Error("Error when starting ACS Service {0}", e);
                        return false;
                    }

                    Log.Warn("Unable to start ACS Service, retrying...");
                    Thread.Sleep(500);
                    continue;
                }
                catch (Exception e) when (e.IsNotFatal())
                {
                    Log.Error(e);
                    throw;
                }

                // Start succeeded without throwing, so the loop stops.
                break;
            }

            Log.Info("Example Camera Station service successfully started");
            return true;
        }

        /// <summary>
        /// A service that is already stopped counts as success. If a normal stop fails, the process
        /// is killed. Otherwise returns false.
        /// </summary>
        public static bool Stop()
        {
            var serviceName = SettingsService.Get<IProductInformation>().ProductName;
            Log.Info($"Stopping {serviceName} ...");
            var service = AcsService;

            if (service == null)
            {
                Log.Error($"The {serviceName} service could not be found");
                return false;
            }

            if (service.Status == ServiceControllerStatus.Stopped)
            {
                Log.Info($"The {serviceName} service is already stopped");
                return true;
            }

            if (ServiceHelper.StopService(service))
            {
                Log.Info($"Stopped {serviceName}");
                return true;
            }

            // Recovery actions are cleared before the kill so the service control manager does not
            // treat the killed process as a failure and restart it.
            SetRecoveryOptions(service.ServiceName, false);

            try
            {
                if (ServiceHelper.KillService(service))
                {
                    Log.Info($"Stopped {serviceName}");
                    return true;
                }
            }
            finally
            {
                // Runs whether or not the kill succeeded and always leaves restart recovery
                // configured, even if the service had none before.
                SetRecoveryOptions(service.ServiceName, true);
            }

            Log.Error($"Stopping {serviceName} failed");
            return false;
        }

        /// <summary>
        /// Creates the service with sc.exe, and only after a zero exit code applies the requested
        /// recovery options.
        /// </summary>
        public static bool Install(string servicePath, bool serviceShouldRecover)
        {
            Log.Info("Installing service - " + servicePath);

            try
            {
                var productName = SettingsService.Get<IProductInformation>().ProductName;

                // Quotes are stripped so the values cannot break the quoting of the command line.
                // For example, name Svc and path C:\s\svc.exe give: create "Svc" binPath=
                // "C:\s\svc.exe". sc.exe needs the space after "binPath=".
                var arguments = string.Format(
                    CultureInfo.InvariantCulture,
                    @"create ""{0}"" binPath= ""{1}""",
                    productName?.Replace("\"", string.Empty, StringComparison.Ordinal),
                    servicePath?.Replace("\"", string.Empty, StringComparison.Ordinal));

                int exitCode = ProcessHelper.Exec("sc.exe", arguments);

                if (exitCode != 0)
                {
                    Log.Warn($"Service installation was not successful. Exit code: {exitCode}");
                    return false;
                }

                SetRecoveryOptions(productName, serviceShouldRecover);
            }
            catch (InvalidOperationException e)
            {
                Log.Error("Install server failed {0}", e);
                return false;
            }

            Log.Info("Service successfully installed");
            return true;
        }

        /// <summary>
        /// Stops the service first and ignores the result of Stop, then deletes the service by its
        /// name with sc.exe. A non-zero exit code or a non-fatal exception yields false.
        /// </summary>
        public static bool Uninstall(string servicePath)
        {
            Log.Info("Uninstalling service - " + servicePath);
            Stop();

            try
            {
                var arguments = string.Format(
                    CultureInfo.InvariantCulture,
                    @"delete ""{0}""",
                    AcsService.ServiceName);

                int exitCode = ProcessHelper.Exec("sc.exe", arguments);

                if (exitCode != 0)
                {
                    Log.Warn($"Service uninstalling was not successful. Exit code: {exitCode}");
                    return false;
                }
            }
            catch (Exception e) when (e.IsNotFatal())
            {
                Log.Error("Uninstall server failed {0}", e);
                return false;
            }

            Log.Info("Service successfully uninstalled");
            return true;
        }

        /// <summary>
        /// Changes the start type through WMI's Win32_Service.ChangeStartMode, and returns true
        /// only when that call reports a return value of 0.
        /// </summary>
        public static bool ServiceStartModeUpdate(ProcessStartupMode startMode)
        {
            // Escapes backslashes and single quotes for the WQL string literal, so a name like O'X
            // becomes O\'X.
            var escapedServiceName = AcsService.ServiceName.Replace("\\", "\\\\", StringComparison.Ordinal).Replace("'", "\\'", StringComparison.Ordinal);
            string query = string.Format(CultureInfo.InvariantCulture, "SELECT * FROM Win32_Service WHERE Name = '{0}'", escapedServiceName);

            try
            {
                using (var wmi = new ManagementObjectSearcher(query))
                {
                    if (wmi == null)
                    {
                        return false;
                    }

                    using (var res = wmi.Get())
                    {
                        foreach (var mo in res)
                        {
                            var service = (ManagementObject)mo;

                            var sParam = service.GetMethodParameters("ChangeStartMode");

                            sParam["startmode"] = ToServiceStartupModeString(startMode);

                            // Returns on the first matching service. If no service matches,
                            // execution falls through to false.
                            return (uint)service.InvokeMethod("ChangeStartMode", sParam, null).Properties["ReturnValue"].Value == 0;
                        }
                    }
                }
            }
            catch (ManagementException e)
            {
                Log.Error("Unable to set startup type {0}", e);
            }

            return false;
        }

        /// <summary>
        /// Converts the enum to the start-mode strings that ChangeStartMode accepts. Any other
        /// value is logged and throws InvalidOperationException.
        /// </summary>
        private static string ToServiceStartupModeString(ProcessStartupMode startMode)
        {
            switch (startMode)
            {
                case ProcessStartupMode.Manual:
                    return "Manual";
                case ProcessStartupMode.Automatic:
                    return "Automatic";
                case ProcessStartupMode.Disabled:
                    return "Disabled";
                default:
                    Log.Error("Unknown start mode");
                    throw new InvalidOperationException("Unknown start mode: " + startMode.ToString());
            }
        }

        /// <summary>
        /// When true, the first two recovery actions are set to restart and the last to none. When
        /// false, all three are set to none.
        /// </summary>
        private static void SetRecoveryOptions(string serviceName, bool serviceShouldRecover)
        {
            if (serviceShouldRecover)
            {
                Log.Info("Setting recovery actions to Restart");

                RecoveryActions.Set(
                    RecoveryActions.Restart,
                    RecoveryActions.Restart,
                    RecoveryActions.None,
                    serviceName);
            }
            else
            {
                Log.Info("Setting recovery actions to None");

                RecoveryActions.Set(
                    RecoveryActions.None,
                    RecoveryActions.None,
                    RecoveryActions.None,
                    serviceName);
            }
        }
    }
}
