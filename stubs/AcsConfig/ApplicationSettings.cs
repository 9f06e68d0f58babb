// Stand-in for the product's AcsConfig library: the product's name, paths and shutdown event names.
using System.IO;
using System.Reflection;
using CA.Core;
using CA.Core.ApplicationSettings;
using CA.Core.Environments;

namespace AcsConfig.ApplicationSettings
{
    public class AcsProductInformation : IProductInformation
    {
        public AcsProductInformation(AxisProductType productType)
        {
        }

        public string ProductName
        {
            get { return "Example Camera Station"; }
        }
    }

    /// <summary>
    /// The folders that depend on where the program runs.
    /// </summary>
    public abstract class DynamicPaths
    {
        /// <summary>
        /// Gets the folder of the running program.
        /// </summary>
        public abstract string ApplicationAssemblyPath { get; }

        /// <summary>
        /// Gets the product's installation folder.
        /// </summary>
        public abstract string InstallationPath { get; }
    }

    public class AcsLocations : ILocations
    {
        private readonly DynamicPaths dynamicPaths;

        public AcsLocations(IProductInformation productInformation, DynamicPaths dynamicPaths)
        {
            this.dynamicPaths = dynamicPaths;
        }

        public string InstallationLogFolderPathCurrentVersion
        {
            get { return Path.Combine(AxisEnvironment.ProductDataPath, "Logs", "Installation", Assembly.GetEntryAssembly().GetName().Version.ToString()); }
        }

        public string PluginInstalledFolderPath
        {
            get { return Path.Combine(this.dynamicPaths.InstallationPath, "Plugins"); }
        }
    }

    public static class AcsIpcInfo
    {
        public static readonly string GlobalServiceControlShutdownEventName = @"Global\ExampleCameraStationServiceControlShutdown";

        public static readonly string GlobalClientShutdownEventName = @"Global\ExampleCameraStationClientShutdown";
    }
}
