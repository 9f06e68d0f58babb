// Stand-in for the product's CA.Core library: brings the components' registry up to the running version.
using System;
using System.Reflection;
using CA.Core.RegistryAccess;
using Microsoft.Win32;

namespace CA.Core.RegistryUpgrade
{
    /// <summary>
    /// Creates a component's base key where missing and writes the running program's version there.
    /// </summary>
    public interface IRegistryUpgradeService
    {
        /// <summary>
        /// Installs or upgrades the server's registry.
        /// </summary>
        void UpgradeServer();

        /// <summary>
        /// Installs or upgrades the client's registry in LocalMachine.
        /// </summary>
        void UpgradeClientLocalMachine();
    }

    internal class RegistryUpgradeService : IRegistryUpgradeService
    {
        private readonly IKnownRegistryPaths knownRegistryPaths;

        public RegistryUpgradeService(IKnownRegistryPaths knownRegistryPaths)
        {
            this.knownRegistryPaths = knownRegistryPaths;
        }

        public void UpgradeServer()
        {
            Upgrade(this.knownRegistryPaths.ServerBasePath);
        }

        public void UpgradeClientLocalMachine()
        {
            Upgrade(this.knownRegistryPaths.ClientBasePath);
        }

        private static void Upgrade(string basePath)
        {
            var version = Assembly.GetEntryAssembly().GetName().Version.ToString();
            using var key = Registry.LocalMachine.CreateSubKey(basePath);
            if (!version.Equals(key.GetValue("Version", null) as string, StringComparison.Ordinal))
            {
                key.SetValue("Version", version);
            }
        }
    }
}
