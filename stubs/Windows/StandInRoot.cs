// Stand-in for the Windows host: the folder that holds the registry, services and tasks of stubs/Windows and stubs/bin.
using System;
using System.IO;

namespace Windows
{
    /// <summary>
    /// The folder of the stand-in's state: $WINDOWS_STANDIN_ROOT, else windows-standin in the temp folder.
    /// </summary>
    internal static class StandInRoot
    {
        /// <summary>
        /// Gets the path of <paramref name="name"/> under the stand-in's folder, read afresh at each call.
        /// </summary>
        public static string PathOf(string name)
        {
            var root = Environment.GetEnvironmentVariable("WINDOWS_STANDIN_ROOT");
            return Path.Combine(string.IsNullOrEmpty(root) ? Path.Combine(Path.GetTempPath(), "windows-standin") : root, name);
        }
    }
}
