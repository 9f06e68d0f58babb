// Stand-in for the product's CA.Core library: runs and ends processes.
using System.Diagnostics;
using System.Linq;
using Axis.Core.Logging;

namespace CA.Core.Processes
{
    public static class ProcessHelper
    {
        /// <summary>
        /// Runs the program, found on PATH, and waits for it.
        /// </summary>
        /// <returns>The program's exit code.</returns>
        public static int Exec(string fileName, string arguments)
        {
            Log.Debug("Running {0} {1}", fileName, arguments);
            using var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
            process.WaitForExit();
            return process.ExitCode;
        }

        /// <summary>
        /// Ends every process of that name.
        /// </summary>
        /// <returns>True when none is left running.</returns>
        public static bool KillProcess(string processName)
        {
            foreach (var process in Process.GetProcessesByName(processName))
            {
                using (process)
                {
                    Log.Info("Killing process {0} ({1})", processName, process.Id);
                    process.Kill();
                    process.WaitForExit(5000);
                }
            }

            return !Process.GetProcessesByName(processName).Any();
        }
    }
}
