/*
 * Each test creates an Installation, which gives it a fresh temp Root holding a copy of the built
 * program under install/SetupActions and a windows folder path, not yet created, for the state
 * named by WINDOWS_STANDIN_ROOT. Run and RunIn start the program with that variable set and
 * stubs/bin first on PATH, wait for it to exit, and keep only the text the run added to the shared
 * ACSSetup.log. Script, RegistryKey and ServiceFolder give the files and paths that tests prepare
 * or inspect. Dispose kills any service process still recorded in the pid file and then deletes
 * Root. Test parallelization is turned off for the assembly because the log file is shared by
 * every run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SetupActions.Tests
{
    /// <summary>
    /// The built program copied into a temp installation folder of its own, run as a process with the stand-in's
    /// state in a folder of its own and stubs/bin first on PATH.
    /// </summary>
    public sealed class Installation : IDisposable
    {
        /// <summary>
        /// The path holds the test assembly's version and no per-test part, so every run appends to
        /// this one file. This is why RunIn reads only the bytes added after it starts.
        /// </summary>
        private static readonly string LogFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Example Corp",
            "Example Camera Station",
            "Logs",
            "Installation",
            typeof(ActionHandler).Assembly.GetName().Version.ToString(),
            "ACSSetup.log");

        public Installation()
        {
            // The prefixed temp subfolder has a unique name, so tests never share a Root.
            this.Root = Directory.CreateTempSubdirectory("SetupActions.Tests.").FullName;
            this.ProgramFolder = Directory.CreateDirectory(Path.Combine(this.Root, "install", "SetupActions")).FullName;
            // This folder is only named here and not created, which lets tests assert that a
            // failed action wrote no state at all.
            this.WindowsRoot = Path.Combine(this.Root, "windows");
            // GetFiles is not recursive, so only the top-level files of the test output are
            // copied, not its subfolders.
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory))
            {
                File.Copy(file, Path.Combine(this.ProgramFolder, Path.GetFileName(file)));
            }
        }

        public string Root { get; }

        public string ProgramFolder { get; }

        public string WindowsRoot { get; }

        /// <summary>
        /// Gets what the last run wrote to ACSSetup.log.
        /// </summary>
        public string Log { get; private set; }

        public string ServiceFolder
        {
            get { return Path.Combine(this.WindowsRoot, "services", "Example Camera Station"); }
        }

        public int Run(params string[] arguments)
        {
            return this.RunIn(this.Root, arguments);
        }

        public int RunIn(string workingFolder, params string[] arguments)
        {
            // The log's length before the run, or 0 if the file does not exist yet, is the offset
            // where this run's output begins.
            var logLength = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
            var startInfo = new ProcessStartInfo(Path.Combine(this.ProgramFolder, "SetupActions")) { WorkingDirectory = workingFolder };
            // ArgumentList passes each argument as it is, so values that contain spaces need no
            // quoting.
            arguments.ToList().ForEach(startInfo.ArgumentList.Add);
            startInfo.Environment["WINDOWS_STANDIN_ROOT"] = this.WindowsRoot;
            // The ':' separator is the Unix PATH form, so the commands in stubs/bin are found
            // before the system ones.
            startInfo.Environment["PATH"] = StubsBin + ":" + Environment.GetEnvironmentVariable("PATH");
            using var process = Process.Start(startInfo);
            process.WaitForExit();

            // FileMode.Open requires the run to have created the log. ReadWrite sharing lets the
            // file be opened while another handle may still hold it for writing.
            using var log = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            log.Seek(logLength, SeekOrigin.Begin);
            // Seeking to the earlier length leaves only this run's text. For example, if the log
            // was 500 bytes before the run and is 620 after, Log gets the last 120 bytes.
            this.Log = new StreamReader(log).ReadToEnd();
            return process.ExitCode;
        }

        /// <summary>
        /// Writes an executable shell script.
        /// </summary>
        public string Script(string path, string body)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            // The script can be read, written and run by its owner only, which is enough for the
            // program and the tests to execute it.
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return path;
        }

        public string RegistryKey(string hive, string path)
        {
            // Each key is a nested folder under the hive's folder. For example, ("LocalMachine",
            // @"SOFTWARE\A\B") maps to WindowsRoot/registry/LocalMachine/SOFTWARE/A/B, and the
            // tests read a value as a file in that folder.
            return Path.Combine(this.WindowsRoot, "registry", hive, path.Replace('\\', '/'));
        }

        /// <summary>
        /// GetProcessById throws ArgumentException when no process has that id, so killing a
        /// process that has already ended does nothing.
        /// </summary>
        public static void Kill(int processId)
        {
            try
            {
                using var process = Process.GetProcessById(processId);
                process.Kill();
            }
            catch (ArgumentException)
            {
            }
        }

        public void Dispose()
        {
            // The service process is killed first so that a program started from Root does not
            // outlive the test whose folder is being deleted.
            var pidFile = Path.Combine(this.ServiceFolder, "pid");
            if (File.Exists(pidFile))
            {
                Kill(int.Parse(File.ReadAllText(pidFile)));
            }

            Directory.Delete(this.Root, true);
        }

        private static string StubsBin
        {
            get
            {
                var folder = new DirectoryInfo(AppContext.BaseDirectory);
                // This walks up from the test output until it reaches the folder holding
                // SetupActions.slnx. The output must lie inside that tree, because above the
                // file-system root Parent is null.
                while (!File.Exists(Path.Combine(folder.FullName, "SetupActions.slnx")))
                {
                    folder = folder.Parent;
                }

                return Path.Combine(folder.FullName, "stubs", "bin");
            }
        }
    }
}
