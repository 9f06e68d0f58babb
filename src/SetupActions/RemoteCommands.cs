/*
 * Shuts down the service-control and client processes during setup. Each close first signals a
 * named global shutdown event. It then polls for the process by name for up to 30 seconds and
 * kills whatever instances are still running.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace SetupActions
{
    internal static class RemoteCommands
    {
        internal static void CloseAcsServiceControl()
        {
            SetEvent(AcsConfig.ApplicationSettings.AcsIpcInfo.GlobalServiceControlShutdownEventName);
            WaitForTermination("AcsServiceControl");
        }

        internal static void CloseAcsClient()
        {
            SetEvent(AcsConfig.ApplicationSettings.AcsIpcInfo.GlobalClientShutdownEventName);
            WaitForTermination("AcsClient");
        }

        private static void SetEvent(string eventName)
        {
            // If no event with that name exists, nothing is signalled, but the wait and kill still
            // run.
            if (EventWaitHandle.TryOpenExisting(eventName, out var acsControlShutdownEvent))
            {
#pragma warning disable CA1416
                acsControlShutdownEvent.Set();
#pragma warning restore CA1416
            }
        }

        private static void WaitForTermination(string processName)
        {
            var stopWatch = Stopwatch.StartNew();

            // The process list is checked about once a second. For example, a process that exits
            // after 3 s is found gone at roughly the 3 s check, and the method returns.
            while (stopWatch.Elapsed < TimeSpan.FromSeconds(30))
            {
                if (Process.GetProcessesByName(processName).Any() == false)
                {
                    return;
                }

                Thread.Sleep(TimeSpan.FromSeconds(1));
            }

            // Exceptions from Kill, such as the process having exited in the meantime, are ignored
            // so the remaining instances are still tried.
            foreach (var clientProcess in Process.GetProcessesByName(processName))
            {
                try
                {
                    clientProcess.Kill();
                }
                catch (InvalidOperationException)
                {
                }
                catch (Exception e) when (e.IsNotFatal())
                {
                }
            }
        }
    }
}
