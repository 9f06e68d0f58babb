// Stand-in for the product's CA.Core library: the application's settings, registered once at start.
using System;
using System.Collections.Generic;

namespace CA.Core.ApplicationSettings
{
    /// <summary>
    /// What the product is called.
    /// </summary>
    public interface IProductInformation
    {
        /// <summary>
        /// Gets the product's name, also the name of its Windows service.
        /// </summary>
        string ProductName { get; }
    }

    /// <summary>
    /// Where the product keeps its files.
    /// </summary>
    public interface ILocations
    {
        /// <summary>
        /// Gets the folder of the installation logs of this version.
        /// </summary>
        string InstallationLogFolderPathCurrentVersion { get; }

        /// <summary>
        /// Gets the folder of the installed plugins.
        /// </summary>
        string PluginInstalledFolderPath { get; }
    }

    public static class SettingsService
    {
        private static readonly Dictionary<Type, object> Settings = new Dictionary<Type, object>();

        public static void Init()
        {
            Settings.Clear();
        }

        public static void Register<T>(T setting)
        {
            Settings[typeof(T)] = setting;
        }

        public static T Get<T>()
        {
            return (T)Settings[typeof(T)];
        }
    }
}
