/*
 * Runs one setup step chosen by the first command-line argument and turns its outcome into a
 * process exit code, where 0 means success and 1 means failure. RunAsync matches that verb against
 * a fixed set of names, in order. It then either hands the whole argument array to an injected
 * action object or calls a private helper. Each helper reads its operands from fixed positions in
 * the stored arguments, and ReportError logs the failure and supplies the 1.
 */
using Axis.Core.Logging;
using CA.Core.ApplicationSettings;
using CA.Core.Processes;
using SetupActions.Install;
using SetupActions.Plugins;
using SetupActions.Uninstall;
using SetupActions.Upgrades;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace SetupActions
{
    public class ActionHandler
    {
        /// <summary>
        /// Injected action objects. The verbs that use them get the full argument array, with the
        /// verb still at index 0.
        /// </summary>
        private readonly IPluginSetupActions pluginSetupActions;
        private readonly IUpgradeActions upgradeActions;
        private readonly IInstallActions installActions;
        private readonly IUninstallActions uninstallActions;
        private readonly ICertificateAuthorityActions certificateAuthorityActions;
        /// <summary>
        /// Raw command line, kept so that the private helpers can read the operands after the verb
        /// at index 1 and beyond.
        /// </summary>
        private readonly string[] args;

        public ActionHandler(
            IPluginSetupActions pluginSetupActions,
            IUpgradeActions upgradeActions,
            IInstallActions installActions,
            IUninstallActions uninstallActions,
            ICertificateAuthorityActions certificateAuthorityActions,
            string[] args)
        {
            this.pluginSetupActions = pluginSetupActions;
            this.upgradeActions = upgradeActions;
            this.installActions = installActions;
            this.uninstallActions = uninstallActions;
            this.certificateAuthorityActions = certificateAuthorityActions;

            this.args = args;
        }

        /// <summary>
        /// Compares the verb ordinally, so the match is case-sensitive. "startservice" matches no
        /// branch, gets logged as unknown, and still returns 0.
        /// </summary>
        public async Task<int> RunAsync()
        {
            // Joining with '|' keeps the argument boundaries visible in the log even when an
            // argument contains spaces.
            Log.Info("Argument into SetupActions: '{0}'", string.Join("|", args));

            if (args.Length < 1)
            {
                return ReportError("No arguments into SetupActions", args);
            }

            string action = args[0];

            if (action.Equals("StartService", StringComparison.Ordinal))
            {
                return StartService();
            }

            if (action.Equals("StopService", StringComparison.Ordinal))
            {
                return StopService();
            }

            if (action.Equals("KillAuxiliaryService", StringComparison.Ordinal))
            {
                return KillAuxiliaryService();
            }

            if (action.Equals("InstallService", StringComparison.Ordinal))
            {
                return InstallService();
            }

            if (action.Equals("UninstallService", StringComparison.Ordinal))
            {
                return UninstallService();
            }

            if (action.Equals("UninstallPlugins", StringComparison.Ordinal))
            {
                // The plugin folder comes from the ILocations settings, which MainApp registers
                // before this handler is created.
                var pluginInstallationPath = SettingsService.Get<ILocations>().PluginInstalledFolderPath;

                return await pluginSetupActions.UninstallAsync(pluginInstallationPath);
            }

            if (action.Equals("AutoStart", StringComparison.Ordinal))
            {
                return AutoStart();
            }

            if (action.Equals("ExitServiceControl", StringComparison.Ordinal))
            {
                RemoteCommands.CloseAcsServiceControl();
                return 0;
            }

            if (action.Equals("ExitClient", StringComparison.Ordinal))
            {
                RemoteCommands.CloseAcsClient();
                return 0;
            }

            if (action.Equals("SetLogPath", StringComparison.Ordinal))
            {
                // Points the filter's log file at the shared ProgramData location that
                // DirectShowDebugSettings.AllUsersRegPath computes.
                DirectShowDebugSettings.LogPath = DirectShowDebugSettings.AllUsersRegPath;
                return 0;
            }

            if (action.Equals("SetTraceLevel3", StringComparison.Ordinal))
            {
                DirectShowDebugSettings.TraceLevel = 3;
                return 0;
            }

            if (action.Equals("SetTraceLevel5", StringComparison.Ordinal))
            {
                DirectShowDebugSettings.TraceLevel = 5;
                return 0;
            }

            if (action.Equals("Upgrade", StringComparison.Ordinal))
            {
                // Upgrade, Uninstall and Install pass the whole argument array on, so each
                // implementation parses its own operands.
                return upgradeActions.Run(args);
            }

            if (action.Equals("Uninstall", StringComparison.Ordinal))
            {
                return uninstallActions.Run(args);
            }

            if (action.Equals("Install", StringComparison.Ordinal))
            {
                return installActions.Run(args);
            }

            if (action.Equals("CleanUpPrevAcs", StringComparison.Ordinal))
            {
                return CleanUpPrevAcsFiles();
            }

            if (action.Equals("ValidateSignedAcsInstallerFile", StringComparison.Ordinal))
            {
                // The installer path to check is the second argument.
                return ValidateSignedFile(args[1]);
            }

            if (action.Equals("ScheduleDbMaintainerTask", StringComparison.Ordinal))
            {
                return ScheduleDbMaintainerTask();
            }

            if (action.Equals("ClearCertificateStore", StringComparison.Ordinal))
            {
                return ClearCertificateStore();
            }

            if (action.Equals("ValidateWindowsMediaFormat", StringComparison.Ordinal))
            {
                return RequirementValidator.ValidateHasWindowsMediaFormat();
            }

            // An unrecognised verb is only logged, and the process exits with 0.
            Log.Error("Unknown argument to SetupActions: '{0}'", action);
            return 0;
        }

        /// <summary>
        /// Returns 0 only when the file carries an embedded signature whose signer certificate
        /// builds a valid chain and has a simple name that matches the expected string exactly.
        /// </summary>
        private static int ValidateSignedFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return ReportError("Could not find signed downloaded installer file.", new[] { filePath });
            }

            try
            {
                // Extracts the signer certificate from the file's Authenticode signature. An
                // unsigned file raises CryptographicException, which the catch below turns into
                // exit code 1.
                using var signerCert = X509Certificate.CreateFromSignedFile(filePath);
                using var cert = new X509Certificate2(signerCert);
                using var chain = new X509Chain();
                // Revocation is checked online. The chain still passes when certificates are
                // outside their validity period or when revocation status for the end or CA
                // certificates cannot be determined.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                chain.ChainPolicy.VerificationFlags =
                    X509VerificationFlags.IgnoreNotTimeValid |
                    X509VerificationFlags.IgnoreEndRevocationUnknown |
                    X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown;

                bool chainIsValid = chain.Build(cert);

                // Both conditions must hold: a chain that builds but has a different signer name
                // still fails with 1.
                return chainIsValid && cert.GetNameInfo(X509NameType.SimpleName, false).Equals("Example Corp", StringComparison.Ordinal) ? 0 : ReportError("Failed to validate signed downloaded installer file.", new[] { filePath });
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                return ReportError("Error occured while validating signed downloaded installer file.", e);
            }
        }

        /// <summary>
        /// Static because it reads no arguments. On failure it logs and returns 1 directly instead
        /// of going through ReportError.
        /// </summary>
        private static int StartService()
        {
            bool result = ActionService.Start();
            if (result)
            {
                Log.Info("Service successfully started.");
                return 0;
            }

            Log.Error("Error when starting service.");
            return 1;
        }

        private int StopService()
        {
            bool result = ActionService.Stop();
            if (result)
            {
                Log.Info("Service successfully stopped.");
                return 0;
            }

            return ReportError("Error when stopping service.", args);
        }

        /// <summary>
        /// Expects exactly two arguments, the verb and the process identifier passed to
        /// ProcessHelper.KillProcess.
        /// </summary>
        private int KillAuxiliaryService()
        {
            if (args.Length != 2)
            {
                return ReportError("Wrong number of arguments specified for KillAuxiliaryService", args);
            }

            bool result = ProcessHelper.KillProcess(args[1]);

            if (result)
            {
                Log.Info("Auxiliary service successfully stopped.");
                return 0;
            }

            return ReportError("Error when stopping auxiliary service.", args);
        }

        /// <summary>
        /// Expects exactly the verb and the service executable path. The service is created with
        /// restart-on-failure recovery enabled.
        /// </summary>
        private int InstallService()
        {
            if (args.Length != 2)
            {
                return ReportError("Wrong number of arguments specified for InstallService", args);
            }

            bool result = ActionService.Install(args[1], true);
            if (result == false)
            {
                return ReportError("Error when installing service.", args);
            }

            return 0;
        }

        /// <summary>
        /// Needs at least the verb and a path; any arguments after index 1 are ignored.
        /// </summary>
        private int UninstallService()
        {
            if (args.Length < 2)
            {
                return ReportError("No arguments for service path into SetupActions", args);
            }

            bool result = ActionService.Uninstall(args[1]);
            if (result)
            {
                return 0;
            }

            return ReportError("Error when uninstalling service.", args);
        }

        /// <summary>
        /// The argument count depends on the sub-command. "Add" needs four arguments, and its two
        /// operands are passed with an empty third value. "Remove" and "Run" need three. For
        /// example, ["AutoStart","Run","T"] calls ScheduledTask.Run("T"), while ["AutoStart","Run"]
        /// falls through to the error.
        /// </summary>
        private int AutoStart()
        {
            if (args[1] == "Add" && args.Length == 4)
            {
                return ScheduledTask.AddStartOnLogOn(args[2], args[3], string.Empty);
            }

            if (args[1] == "Remove" && args.Length == 3)
            {
                return ScheduledTask.Remove(args[2]);
            }

            if (args[1] == "Run" && args.Length == 3)
            {
                return ScheduledTask.Run(args[2]);
            }

            return ReportError("Invalid arguments specified for auto start", args);
        }

        /// <summary>
        /// Both overloads log the failure and return 1, so callers can write "return
        /// ReportError(...)" as their failure exit code.
        /// </summary>
        private static int ReportError(string message, string[] args)
        {
            // Unlike the opening log line in RunAsync, this joins the arguments with spaces.
            Log.Error("ReportError - {0}. Args: '{1}'", message, string.Join(" ", args));
            return 1;
        }

        private static int ReportError(string message, Exception exception)
        {
            Log.Error(message, exception);
            return 1;
        }

        /// <summary>
        /// Expects the verb, the previous install folder and the new install folder. It deletes the
        /// previous folder recursively only when the two paths differ and the folder exists.
        /// </summary>
        private int CleanUpPrevAcsFiles()
        {
            Log.Info("CleanUpPrevAcsFiles");

            if (args.Length != 3)
            {
                // Each argument is logged on its own line so that a miscounted command line can be
                // diagnosed.
                foreach (var arg in args)
                {
                    Log.Info("Argument to CleanUpPrevAcsFiles {0}", arg);
                }
                return ReportError("Invalid number of arguments specified for CleanUpPrevAcsFiles", args);
            }

            // Quotes are stripped from both paths, so "\"C:\A\"" and "C:\A" compare equal and
            // resolve to the same directory.
            var prevInstallPath = args[1].Replace("\"", string.Empty, StringComparison.Ordinal);
            var newInstallPath = args[2].Replace("\"", string.Empty, StringComparison.Ordinal);

            // When the old and new paths are equal, the folder is the current installation and
            // must not be deleted.
            if (string.Compare(prevInstallPath, newInstallPath, StringComparison.Ordinal) == 0)
            {
                Log.Info("Old installation path is the same as the new one.");
                return 0;
            }

            if (Directory.Exists(prevInstallPath))
            {
                Log.Info("Removing previous installation folder: {0}", prevInstallPath);
                try
                {
                    // Only UnauthorizedAccessException is handled here. Other I/O exceptions
                    // propagate to MainApp, which logs them and exits with 1.
                    Directory.Delete(prevInstallPath, true);
                }
                catch (UnauthorizedAccessException ex)
                {
                    return ReportError("Some files were not removed from the previous installation: " + prevInstallPath, ex);
                }
            }

            // A missing previous folder also counts as success.
            return 0;
        }

        /// <summary>
        /// Follows the same pattern as AutoStart: "Add" needs four arguments and "Remove" needs
        /// three. Any other shape is reported as an error.
        /// </summary>
        private int ScheduleDbMaintainerTask()
        {
            if (args[1] == "Add" && args.Length == 4)
            {
                return ScheduledTask.AddDbMaintainerTask(args[2], args[3]);
            }

            if (args[1] == "Remove" && args.Length == 3)
            {
                return ScheduledTask.Remove(args[2]);
            }

            return ReportError("Invalid number of arguments specified for ScheduleDbMaintainerTask", args);
        }

        private int ClearCertificateStore()
        {
            return certificateAuthorityActions.ClearCertificateStore();
        }
    }
}
