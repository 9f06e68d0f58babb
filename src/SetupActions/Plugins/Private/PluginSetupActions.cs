/*
 * Uninstalls each plugin found under a folder by running that plugin's own uninstall command. The
 * enumerator yields the plugin directories, and the parser reads each directory's metadata. The
 * commands from that metadata are resolved against the directory and handed to the executor
 * together with a context built from the metadata. All plugins are processed concurrently, and the
 * method returns 0 once every one has finished.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CA.Core.Components;
using CA.Core.Telemetering;

namespace SetupActions.Plugins.Private
{
    internal class PluginSetupActions : IPluginSetupActions
    {
        private readonly IInstalledComponentEnumerator installedComponentEnumerator;
        private readonly IComponentMetadataParser componentMetadataParser;
        private readonly IComponentCommandExecutor componentCommandExecutor;

        public PluginSetupActions(IInstalledComponentEnumerator installedComponentEnumerator, IComponentMetadataParser componentMetadataParser, IComponentCommandExecutor componentCommandExecutor)
        {
            this.installedComponentEnumerator = installedComponentEnumerator;
            this.componentMetadataParser = componentMetadataParser;
            this.componentCommandExecutor = componentCommandExecutor;
        }
        
        public async Task<int> UninstallAsync(string installedPluginsFolderPath)
        {
            // Select starts one uninstall per directory at once, and WhenAll waits for all of
            // them. Any exception other than ComponentCommandException faults the combined task
            // and is rethrown by this await.
            await Task.WhenAll(this.installedComponentEnumerator.GetComponentDirectories(installedPluginsFolderPath)
                .Select(UninstallPluginAsync));
 
            return 0;
        }

        private async Task UninstallPluginAsync(DirectoryInfo pluginDirectory)
        {
            var metadata = this.componentMetadataParser.ParseMetadata(pluginDirectory);
            // A directory whose metadata parses to null is skipped without any log.
            if (metadata == null)
            {
                return;
            }

            var pluginCommands = ComponentCommandsConverter.ToComponentCommands(metadata.Commands, pluginDirectory.FullName);

            try
            {
                await this.componentCommandExecutor.ExecuteCommandAsync(pluginCommands.Uninstall, metadata.ToComponentContext(), CancellationToken.None);
            }
            catch (ComponentCommandException e)
            {
                // Command failures go to telemetry and are swallowed, so one failing plugin does
                // not stop the others or change the result.
                Telemetry.Exception(TelemetryCategory.Plugin, e);
            }
        }
    }
}
