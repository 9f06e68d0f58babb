// Stand-in for the product's CA.Core library: the installed plugins, their component.json and their commands.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Axis.Core.Logging;

namespace CA.Core.Components
{
    /// <summary>
    /// Finds the installed components.
    /// </summary>
    public interface IInstalledComponentEnumerator
    {
        /// <summary>
        /// Gets the subfolders of <paramref name="folder"/>, none where it is missing.
        /// </summary>
        IEnumerable<DirectoryInfo> GetComponentDirectories(string folder);
    }

    /// <summary>
    /// Reads a component's metadata.
    /// </summary>
    public interface IComponentMetadataParser
    {
        /// <summary>
        /// Reads the component.json of the component's folder.
        /// </summary>
        /// <returns>The metadata, null where it is missing or unreadable.</returns>
        ComponentMetadata ParseMetadata(DirectoryInfo componentDirectory);
    }

    /// <summary>
    /// Runs a component's commands.
    /// </summary>
    public interface IComponentCommandExecutor
    {
        /// <summary>
        /// Runs the command in its folder and waits for it; nothing where there is no command.
        /// </summary>
        /// <exception cref="ComponentCommandException">The command cannot start or exits non-zero.</exception>
        Task ExecuteCommandAsync(ComponentCommand command, ComponentContext context, CancellationToken cancellationToken);
    }

    public class ComponentMetadata
    {
        public string Name { get; set; }

        public Dictionary<string, string> Commands { get; set; }

        public ComponentContext ToComponentContext()
        {
            return new ComponentContext(this.Name);
        }
    }

    public class ComponentContext
    {
        public ComponentContext(string name)
        {
            this.Name = name;
        }

        public string Name { get; }
    }

    public class ComponentCommand
    {
        public ComponentCommand(string fileName, string arguments, string workingDirectory)
        {
            this.FileName = fileName;
            this.Arguments = arguments;
            this.WorkingDirectory = workingDirectory;
        }

        public string FileName { get; }

        public string Arguments { get; }

        public string WorkingDirectory { get; }
    }

    public class ComponentCommands
    {
        public ComponentCommand Uninstall { get; set; }
    }

    public class ComponentCommandException : Exception
    {
        public ComponentCommandException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    public static class ComponentCommandsConverter
    {
        /// <summary>
        /// Turns each command line into a command whose program is taken in the component's folder.
        /// </summary>
        public static ComponentCommands ToComponentCommands(Dictionary<string, string> commands, string componentFolder)
        {
            return new ComponentCommands { Uninstall = ToCommand(commands?.GetValueOrDefault("Uninstall"), componentFolder) };
        }

        private static ComponentCommand ToCommand(string commandLine, string componentFolder)
        {
            if (string.IsNullOrWhiteSpace(commandLine))
            {
                return null;
            }

            var parts = commandLine.Trim().Split(' ', 2);
            return new ComponentCommand(Path.Combine(componentFolder, parts[0]), parts.Length > 1 ? parts[1] : string.Empty, componentFolder);
        }
    }

    internal class InstalledComponentEnumerator : IInstalledComponentEnumerator
    {
        public IEnumerable<DirectoryInfo> GetComponentDirectories(string folder)
        {
            var directory = new DirectoryInfo(folder);
            return directory.Exists ? directory.GetDirectories() : Enumerable.Empty<DirectoryInfo>();
        }
    }

    internal class ComponentMetadataParser : IComponentMetadataParser
    {
        public ComponentMetadata ParseMetadata(DirectoryInfo componentDirectory)
        {
            var path = Path.Combine(componentDirectory.FullName, "component.json");

            try
            {
                return JsonSerializer.Deserialize<ComponentMetadata>(File.ReadAllText(path));
            }
            catch (Exception e) when (e is IOException || e is JsonException)
            {
                Log.Warn("No readable component metadata in {0}: {1}", componentDirectory.FullName, e.Message);
                return null;
            }
        }
    }

    internal class ComponentCommandExecutor : IComponentCommandExecutor
    {
        public async Task ExecuteCommandAsync(ComponentCommand command, ComponentContext context, CancellationToken cancellationToken)
        {
            if (command == null)
            {
                return;
            }

            Log.Info("Running {0} {1} for component {2}", command.FileName, command.Arguments, context.Name);
            var startInfo = new ProcessStartInfo(command.FileName, command.Arguments) { WorkingDirectory = command.WorkingDirectory, UseShellExecute = false };

            Process process;
            try
            {
                process = Process.Start(startInfo);
            }
            catch (Win32Exception e)
            {
                throw new ComponentCommandException($"Component {context.Name}: cannot start {command.FileName}", e);
            }

            using (process)
            {
                await process.WaitForExitAsync(cancellationToken);
                if (process.ExitCode != 0)
                {
                    throw new ComponentCommandException($"Component {context.Name}: {command.FileName} exited with {process.ExitCode}");
                }
            }
        }
    }
}
