/*
 * Derives paths from the running executable. For example, C:\Product\bin\Setup.exe gives an
 * assembly path of C:\Product\bin and an installation path of C:\Product.
 */
using System;
using System.IO;
using AcsConfig.ApplicationSettings;

namespace SetupActions
{
    /// <summary>
    /// Implementation of <see cref="DynamicPaths"/> for SetupActions.
    /// </summary>
    internal class SetupActionsDynamicPaths : DynamicPaths
    {
        /// <inheritdoc />
        public override string ApplicationAssemblyPath
        {
            get
            {
                var currentPath = Environment.ProcessPath;
                return Path.GetDirectoryName(currentPath);
            }
        }

        /// <inheritdoc />
        public override string InstallationPath
        {
            get
            {
                var parent = new DirectoryInfo(ApplicationAssemblyPath).Parent;
                // If the executable sits in a drive root, Parent is null here.
                return parent!.FullName;
            }
        }
    }
}
