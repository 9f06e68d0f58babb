using System;
using System.Globalization;
using System.IO;
using System.Text;
using CA.Core.Processes;

namespace SetupActions
{
    /// <summary>
    /// Handles the management of Windows Scheduled Tasks.
    /// </summary>
    public static class ScheduledTask
    {
        /// <summary>
        /// Adds a startup task that will be run when a user logs on.
        /// </summary>
        /// <param name="taskName">Task to add.</param>
        /// <param name="filePath">Program to execute.</param>
        /// <param name="arguments">Arguments to supply to the application.</param>
        /// <returns>Process return code.</returns>
        public static int AddStartOnLogOn(string taskName, string filePath, string arguments = "")
        {
            // The program's own folder becomes the task's working directory.
            var workingDirectory = Path.GetDirectoryName(filePath);

            // Every occurrence of each placeholder in the template resource is replaced using
            // ordinal comparison.
            var onUserLogInTask = Properties.Resources.OnUserLogInTask
                .Replace("$$COMMAND$$", filePath, StringComparison.Ordinal)
                .Replace("$$ARGUMENTS$$", arguments, StringComparison.Ordinal)
                .Replace("$$WORKINGDIR$$", workingDirectory, StringComparison.Ordinal);

            // A random file name in the temp folder keeps separate calls from overwriting each
            // other's task file.
            var xmlTaskFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Encoding.Unicode writes the file as UTF-16 with a byte order mark.
            File.WriteAllText(xmlTaskFilePath, onUserLogInTask, Encoding.Unicode);

            // /F replaces an existing task with the same name instead of failing.
            var arg = string.Format(CultureInfo.InvariantCulture, "/CREATE /TN \"{0}\" /XML \"{1}\" /F", EscapeTaskName(taskName), xmlTaskFilePath);
            var returnValue = ProcessHelper.Exec("schtasks.exe", arg);

            // The XML file is only needed by schtasks, so it is deleted once Exec returns.
            File.Delete(xmlTaskFilePath);

            return returnValue;
        }

        /// <summary>
        /// Deletes a specified startup task.
        /// </summary>
        /// <param name="taskName">Task to delete.</param>
        /// <returns>Process return code.</returns>
        public static int Remove(string taskName)
        {
            var arg = string.Format(CultureInfo.InvariantCulture, "/DELETE /TN \"{0}\" /F", EscapeTaskName(taskName));
            return ProcessHelper.Exec("schtasks.exe", arg);
        }

        /// <summary>
        /// Runs a specified task.
        /// </summary>
        /// <param name="taskName">Task to run.</param>
        /// <returns>Process return code.</returns>
        public static int Run(string taskName)
        {
            var arg = string.Format(CultureInfo.InvariantCulture, "/RUN /TN \"{0}\"", EscapeTaskName(taskName));
            return ProcessHelper.Exec("schtasks.exe", arg);
        }

        /// <summary>
        /// Adds a task for triggering the Db Maintainer.
        /// </summary>
        /// <param name="taskName">Task to add.</param>
        /// <param name="filePath">Program to execute.</param>
        /// <returns>Process return code.</returns>
        public static int AddDbMaintainerTask(string taskName, string filePath)
        {
            var workingDirectory = Path.GetDirectoryName(filePath);

            var onDbMaintainerTask = Properties.Resources.DbMaintainerTask
                .Replace("$$COMMAND$$", filePath, StringComparison.Ordinal)
                .Replace("$$ARGUMENTS$$", "--ACS", StringComparison.Ordinal)
                .Replace("$$WORKINGDIR$$", workingDirectory, StringComparison.Ordinal);

            var xmlTaskFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(xmlTaskFilePath, onDbMaintainerTask, Encoding.Unicode);

            // There is no /F here, so creation fails when a task with this name already exists.
            var arg = string.Format(CultureInfo.InvariantCulture, "/CREATE /TN \"{0}\" /XML \"{1}\"", EscapeTaskName(taskName), xmlTaskFilePath);
            var returnValue = ProcessHelper.Exec("schtasks.exe", arg);

            File.Delete(xmlTaskFilePath);

            return returnValue;
        }

        /// <summary>
        /// Strips double quotes so the name cannot end the quoted /TN argument early, e.g. My
        /// "Task" becomes My Task. A null name stays null.
        /// </summary>
        private static string EscapeTaskName(string taskName)
        {
            return taskName?.Replace("\"", string.Empty, StringComparison.Ordinal);
        }
    }
}
