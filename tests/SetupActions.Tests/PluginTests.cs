/*
 * The tests lay out plugin folders under install/Plugins, next to the program's folder. Each
 * plugin has a component.json naming an uninstall command and, optionally, a script that records
 * where and how it ran. Running UninstallPlugins must run each plugin's command in its own folder,
 * log unreadable or failing plugins, and still exit 0.
 */
using System.IO;
using Xunit;

namespace SetupActions.Tests
{
    public class PluginTests
    {
        [Fact]
        public void UninstallPlugins_RunsEachPluginsUninstallCommandInItsFolder()
        {
            using var installation = new Installation();
            // The command's words after the first are passed as arguments. The script writes its
            // working folder and then its arguments to the file uninstalled.
            var doors = Plugin(installation, "Doors", "uninstall.sh --all", "pwd > uninstalled; echo \"$@\" >> uninstalled");
            var audio = Plugin(installation, "Audio", "remove.sh", "pwd > uninstalled");
            // This folder has no component.json, which produces the "No readable component
            // metadata" log line.
            Directory.CreateDirectory(Path.Combine(installation.Root, "install", "Plugins", "Empty"));

            Assert.Equal(0, installation.Run("UninstallPlugins"));

            // The expected text shows that the working folder was the plugin's folder and that
            // "--all" arrived as an argument.
            Assert.Equal(doors + "\n--all\n", File.ReadAllText(Path.Combine(doors, "uninstalled")));
            Assert.Equal(audio + "\n", File.ReadAllText(Path.Combine(audio, "uninstalled")));
            Assert.Contains("No readable component metadata", installation.Log);
        }

        [Fact]
        public void UninstallPlugins_FailingPlugin_IsReportedAndTheOthersStillRun()
        {
            using var installation = new Installation();
            Plugin(installation, "Broken", "uninstall.sh", "exit 3");
            // A null script leaves the command pointing at a file that does not exist.
            Plugin(installation, "Missing", "absent.sh", null);
            var doors = Plugin(installation, "Doors", "uninstall.sh", "pwd > uninstalled");

            Assert.Equal(0, installation.Run("UninstallPlugins"));

            Assert.True(File.Exists(Path.Combine(doors, "uninstalled")));
            Assert.Contains("Telemetry Plugin: CA.Core.Components.ComponentCommandException: Component Broken", installation.Log);
            Assert.Contains("Telemetry Plugin: CA.Core.Components.ComponentCommandException: Component Missing", installation.Log);
        }

        private static string Plugin(Installation installation, string name, string uninstall, string script)
        {
            var folder = Directory.CreateDirectory(Path.Combine(installation.Root, "install", "Plugins", name)).FullName;
            // Name and command are inserted without JSON escaping, so they must not contain quotes
            // or backslashes.
            File.WriteAllText(Path.Combine(folder, "component.json"), $"{{ \"Name\": \"{name}\", \"Commands\": {{ \"Uninstall\": \"{uninstall}\" }} }}");
            if (script != null)
            {
                // Only the first space-separated word of the command names the script file.
                installation.Script(Path.Combine(folder, uninstall.Split(' ')[0]), script);
            }

            return folder;
        }
    }
}
