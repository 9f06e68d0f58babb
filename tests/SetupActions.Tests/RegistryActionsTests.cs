/*
 * These tests check the registry writes of each action. A key is a folder under
 * WindowsRoot/registry/<hive>, and a value is a file whose first line is its type and whose second
 * line is its data, such as "String\nsv-SE" or "DWord\n1". Components are passed as one
 * comma-separated argument, and each component has its own key.
 */
using System.IO;
using Xunit;

namespace SetupActions.Tests
{
    public class RegistryActionsTests
    {
        /// <summary>
        /// The list is one argument that names both components, separated by a comma without
        /// spaces.
        /// </summary>
        private const string Both = "AXIS_Camera_Station_Server,AXIS_Camera_Station_Client";
        private const string ServerPath = @"SOFTWARE\Example Corp\Example Camera Station\Server";
        private const string ClientPath = @"SOFTWARE\Example Corp\Example Camera Station\Client";
        private const string DeploymentPath = @"SOFTWARE\Example Corp\Update Service\Deployments\Example Camera Station";
        private const string TraceKeyPath = @"SOFTWARE\Microsoft\DirectShow\Debug\AxisAcsSrcFilter.ax";

        [Fact]
        public void Install_WritesVersionAndLanguageOfEachComponent()
        {
            using var installation = new Installation();

            Assert.Equal(0, installation.Run("Install", Both, "sv-SE"));

            // The expected Version is the test assembly's own version, which matches the program's
            // version because the program was built together with it.
            var version = typeof(ActionHandler).Assembly.GetName().Version.ToString();
            foreach (var path in new[] { ServerPath, ClientPath })
            {
                var key = installation.RegistryKey("LocalMachine", path);
                Assert.Equal("String\n" + version, File.ReadAllText(Path.Combine(key, "Version")));
                Assert.Equal("String\nsv-SE", File.ReadAllText(Path.Combine(key, "Language")));
            }
        }

        [Fact]
        public void Install_UnknownComponent_ExitsOneAndWritesNothing()
        {
            using var installation = new Installation();

            // One unknown name among known ones makes the whole call fail. Because no registry
            // folder exists afterwards, the known component was not written either.
            Assert.Equal(1, installation.Run("Install", "AXIS_Camera_Station_Server,Unknown", "sv-SE"));
            Assert.False(Directory.Exists(installation.WindowsRoot));
        }

        [Fact]
        public void Upgrade_WritesLanguageOnlyWhereGiven()
        {
            using var installation = new Installation();

            // With no language argument, Upgrade writes Version but no Language value.
            Assert.Equal(0, installation.Run("Upgrade", "AXIS_Camera_Station_Server"));
            Assert.Equal(0, installation.Run("Upgrade", "AXIS_Camera_Station_Client", "de-DE"));

            var server = installation.RegistryKey("LocalMachine", ServerPath);
            var client = installation.RegistryKey("LocalMachine", ClientPath);
            Assert.True(File.Exists(Path.Combine(server, "Version")));
            Assert.False(File.Exists(Path.Combine(server, "Language")));
            Assert.True(File.Exists(Path.Combine(client, "Version")));
            Assert.Equal("String\nde-DE", File.ReadAllText(Path.Combine(client, "Language")));
        }

        [Fact]
        public void Uninstall_DeletesTheComponentsKeys()
        {
            using var installation = new Installation();
            Assert.Equal(0, installation.Run("Install", Both, "sv-SE"));
            // The deployment key and the current user's client key are created empty, to show that
            // Uninstall removes them too.
            Directory.CreateDirectory(installation.RegistryKey("LocalMachine", DeploymentPath));
            Directory.CreateDirectory(installation.RegistryKey("CurrentUser", ClientPath));

            Assert.Equal(0, installation.Run("Uninstall", Both));

            Assert.False(Directory.Exists(installation.RegistryKey("LocalMachine", ServerPath)));
            Assert.False(Directory.Exists(installation.RegistryKey("LocalMachine", ClientPath)));
            Assert.False(Directory.Exists(installation.RegistryKey("CurrentUser", ClientPath)));
            Assert.False(Directory.Exists(installation.RegistryKey("LocalMachine", DeploymentPath)));
        }

        [Fact]
        public void Uninstall_KeepsTheTelemetryValues()
        {
            using var installation = new Installation();
            Assert.Equal(0, installation.Run("Install", "AXIS_Camera_Station_Server", "sv-SE"));
            // Telemetry is a subkey of the server key, holding values of two different types.
            var telemetry = installation.RegistryKey("LocalMachine", ServerPath + @"\Telemetry");
            Directory.CreateDirectory(telemetry);
            File.WriteAllText(Path.Combine(telemetry, "InstallationId"), "String\nabc-123");
            File.WriteAllText(Path.Combine(telemetry, "Consent"), "DWord\n1");

            Assert.Equal(0, installation.Run("Uninstall", "AXIS_Camera_Station_Server"));

            // After Uninstall the only entry left under the server key is the Telemetry folder:
            // Version and Language are gone, but the key itself stays because it still holds
            // Telemetry.
            Assert.Equal(new[] { telemetry }, Directory.GetFileSystemEntries(installation.RegistryKey("LocalMachine", ServerPath)));
            Assert.Equal("String\nabc-123", File.ReadAllText(Path.Combine(telemetry, "InstallationId")));
            Assert.Equal("DWord\n1", File.ReadAllText(Path.Combine(telemetry, "Consent")));
        }

        [Theory]
        [InlineData("SetTraceLevel3", 3)]
        [InlineData("SetTraceLevel5", 5)]
        public void SetTraceLevel_WritesTraceWhereTheFilterKeyExists(string action, int level)
        {
            using var installation = new Installation();
            var key = installation.RegistryKey("LocalMachine", TraceKeyPath);

            // With no filter key, the action still exits 0 and does not create the key.
            Assert.Equal(0, installation.Run(action));
            Assert.False(Directory.Exists(key));

            Directory.CreateDirectory(key);
            Assert.Equal(0, installation.Run(action));
            // The level comes from the action's name, so SetTraceLevel5 writes "DWord\n5".
            Assert.Equal("DWord\n" + level, File.ReadAllText(Path.Combine(key, "TRACE")));
        }
    }
}
