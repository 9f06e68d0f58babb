/*
 * The tests drive service actions on a service whose state is a folder of files: binPath, failure,
 * pid and start. Most tests install a shell script as the service through InstalledService and
 * then find its process through the pid file. Ended treats a process as gone when it has no /proc
 * entry or is a zombie. The last test calls ActionService in process, and it points
 * WINDOWS_STANDIN_ROOT at the same folder first.
 */
using System.Diagnostics;
using System.IO;
using AcsConfig.ApplicationSettings;
using CA.Core;
using CA.Core.ApplicationSettings;
using Xunit;

namespace SetupActions.Tests
{
    public class ServiceActionsTests
    {
        [Fact]
        public void InstallService_CreatesTheServiceWithRecoveryActionsOnce()
        {
            using var installation = new Installation();
            // exec replaces the shell with sleep, so the recorded pid belongs to the process that
            // keeps running.
            var program = installation.Script(Path.Combine(installation.Root, "service.sh"), "exec sleep 60");

            Assert.Equal(0, installation.Run("InstallService", program));
            Assert.Equal(program, File.ReadAllText(Path.Combine(installation.ServiceFolder, "binPath")));
            // The recovery setting is compared as a literal string.
            Assert.Equal("reset= 86400 actions= restart/60000/restart/60000//60000", File.ReadAllText(Path.Combine(installation.ServiceFolder, "failure")));

            // A second install of the same service exits 1, and so does an install with no program
            // path.
            Assert.Equal(1, installation.Run("InstallService", program));
            Assert.Equal(1, installation.Run("InstallService"));
        }

        [Fact]
        public void StartService_RunsTheProgram()
        {
            using var installation = InstalledService("exec sleep 60");

            Assert.Equal(0, installation.Run("StartService"));
            Assert.False(ServiceProcess(installation).HasExited);
        }

        [Fact]
        public void StartService_NotInstalledOrProgramMissing_ExitsOne()
        {
            using var installation = new Installation();
            Assert.Equal(1, installation.Run("StartService"));

            // Installing succeeds even when the program is missing; the failure only shows when
            // the service is started.
            Assert.Equal(0, installation.Run("InstallService", Path.Combine(installation.Root, "missing")));
            Assert.Equal(1, installation.Run("StartService"));
        }

        [Fact]
        public void StopService_EndsTheProgram()
        {
            using var installation = InstalledService("exec sleep 60");
            Assert.Equal(0, installation.Run("StartService"));
            using var process = ServiceProcess(installation);

            Assert.Equal(0, installation.Run("StopService"));
            Assert.True(Ended(process));
        }

        [Fact]
        public void StopService_ProgramIgnoringTheStop_IsKilledWithoutRecovery()
        {
            // trap '' TERM makes the shell ignore SIGTERM, so only a kill can end it.
            using var installation = InstalledService("trap '' TERM\nwhile true; do sleep 1; done");
            Assert.Equal(0, installation.Run("StartService"));
            using var process = ServiceProcess(installation);

            Assert.Equal(0, installation.Run("StopService"));

            Assert.True(Ended(process));
            // The log shows the order: recovery is turned off before the kill so that the kill
            // does not trigger a restart, and it is restored afterwards, as the next assertion
            // confirms.
            Assert.Matches("(?s)Setting recovery actions to None.*Killing process.*Setting recovery actions to Restart", installation.Log);
            Assert.Equal("reset= 86400 actions= restart/60000/restart/60000//60000", File.ReadAllText(Path.Combine(installation.ServiceFolder, "failure")));
        }

        [Fact]
        public void UninstallService_StopsAndDeletesTheService()
        {
            using var installation = InstalledService("exec sleep 60");
            Assert.Equal(0, installation.Run("StartService"));
            using var process = ServiceProcess(installation);

            // The service's own binPath value is passed back to the uninstall call.
            Assert.Equal(0, installation.Run("UninstallService", File.ReadAllText(Path.Combine(installation.ServiceFolder, "binPath"))));

            Assert.True(Ended(process));
            Assert.False(Directory.Exists(installation.ServiceFolder));
        }

        [Fact]
        public void KillAuxiliaryService_EndsEveryProcessOfThatName()
        {
            using var installation = new Installation();
            var program = installation.Script(Path.Combine(installation.Root, "auxiliary"), "while true; do sleep 1; done");
            // Two processes run the same script, so the test checks that every process with that
            // name is ended, not just one.
            using var first = Process.Start(program);
            using var second = Process.Start(program);

            try
            {
                Assert.Equal(0, installation.Run("KillAuxiliaryService", "auxiliary"));
                Assert.True(first.WaitForExit(5000) && second.WaitForExit(5000));
                // With no process name given, the action exits 1.
                Assert.Equal(1, installation.Run("KillAuxiliaryService"));
            }
            finally
            {
                // This kills whatever is still running if an assertion failed; Kill ignores
                // processes that have already ended.
                Installation.Kill(first.Id);
                Installation.Kill(second.Id);
            }
        }

        [Fact]
        public void ServiceStartModeUpdate_Disabled_KeepsTheServiceFromStarting()
        {
            using var installation = InstalledService("exec sleep 60");
            SettingsService.Init();
            SettingsService.Register<IProductInformation>(new AcsProductInformation(AxisProductType.ServerApplication));
            // This sets the test process's own environment, so the in-process ActionService call
            // reaches this installation's folder. The variable stays set for later tests in the
            // same process.
            System.Environment.SetEnvironmentVariable("WINDOWS_STANDIN_ROOT", installation.WindowsRoot);

            Assert.True(ActionService.ServiceStartModeUpdate(ProcessStartupMode.Disabled));

            Assert.Equal("disabled", File.ReadAllText(Path.Combine(installation.ServiceFolder, "start")));
            // A disabled start mode makes StartService exit 1.
            Assert.Equal(1, installation.Run("StartService"));
        }

        /// <summary>
        /// The caller owns the returned Installation and must dispose it.
        /// </summary>
        private static Installation InstalledService(string body)
        {
            var installation = new Installation();
            Assert.Equal(0, installation.Run("InstallService", installation.Script(Path.Combine(installation.Root, "service.sh"), body)));
            return installation;
        }

        private static Process ServiceProcess(Installation installation)
        {
            // GetProcessById throws if the recorded process has already exited.
            return Process.GetProcessById(int.Parse(File.ReadAllText(Path.Combine(installation.ServiceFolder, "pid"))));
        }

        private static bool Ended(Process process)
        {
            var stat = $"/proc/{process.Id}/stat";
            // The state letter follows the command name's closing parenthesis in /proc/<pid>/stat,
            // so a line such as "4321 (sleep) Z 1 ..." means the process has exited but has not
            // been reaped.
            return !File.Exists(stat) || File.ReadAllText(stat).Contains(") Z ");
        }
    }
}
