// Stand-in for the product's CA.Core library: access to one registry key path.
using Microsoft.Win32;

namespace CA.Core.RegistryAccess
{
    /// <summary>
    /// Reads and writes one registry key.
    /// </summary>
    public interface IRegistryAccessor
    {
        /// <summary>
        /// Sets a value of the key, creating the key where it is missing.
        /// </summary>
        void Set(string name, object value);

        /// <summary>
        /// Deletes the key with all its subkeys; nothing where it is missing.
        /// </summary>
        void DeleteRootKey();
    }

    /// <summary>
    /// Makes accessors on registry key paths.
    /// </summary>
    public interface IRegistryAccessorFactory
    {
        /// <summary>
        /// An accessor on the path in LocalMachine, in the default view.
        /// </summary>
        IRegistryAccessor CreateLocal(string path);

        /// <summary>
        /// An accessor on the path in LocalMachine, in the 64-bit view.
        /// </summary>
        IRegistryAccessor CreateLocal64(string path);

        /// <summary>
        /// An accessor on the path in LocalMachine, in the 32-bit view.
        /// </summary>
        IRegistryAccessor CreateLocal32(string path);

        /// <summary>
        /// An accessor on the path in the given hive and view.
        /// </summary>
        IRegistryAccessor Create(RegistryHive hive, RegistryView view, string path);
    }

    /// <summary>
    /// The registry paths of the product's components.
    /// </summary>
    public interface IKnownRegistryPaths
    {
        /// <summary>
        /// Gets the client's base key path.
        /// </summary>
        string ClientBasePath { get; }

        /// <summary>
        /// Gets the server's base key path.
        /// </summary>
        string ServerBasePath { get; }
    }

    /// <summary>
    /// The registry value names and key paths that the product writes.
    /// </summary>
    public interface IKnownRegistryKeys
    {
        /// <summary>
        /// Gets the name of the client's language value.
        /// </summary>
        string ClientLanguage { get; }

        /// <summary>
        /// Gets the name of the server's language value.
        /// </summary>
        string ServerLanguage { get; }

        /// <summary>
        /// Gets the key path of the server's deployment in the update agent.
        /// </summary>
        string ServerUpdateAgentDeployment { get; }
    }

    internal class RegistryAccessorFactory : IRegistryAccessorFactory
    {
        public IRegistryAccessor CreateLocal(string path)
        {
            return this.Create(RegistryHive.LocalMachine, RegistryView.Default, path);
        }

        public IRegistryAccessor CreateLocal64(string path)
        {
            return this.Create(RegistryHive.LocalMachine, RegistryView.Registry64, path);
        }

        public IRegistryAccessor CreateLocal32(string path)
        {
            return this.Create(RegistryHive.LocalMachine, RegistryView.Registry32, path);
        }

        public IRegistryAccessor Create(RegistryHive hive, RegistryView view, string path)
        {
            return new RegistryAccessor(hive, view, path);
        }
    }

    internal class RegistryAccessor : IRegistryAccessor
    {
        private readonly RegistryHive hive;
        private readonly RegistryView view;
        private readonly string path;

        public RegistryAccessor(RegistryHive hive, RegistryView view, string path)
        {
            this.hive = hive;
            this.view = view;
            this.path = path;
        }

        public void Set(string name, object value)
        {
            using var baseKey = RegistryKey.OpenBaseKey(this.hive, this.view);
            using var key = baseKey.CreateSubKey(this.path);
            key.SetValue(name, value);
        }

        public void DeleteRootKey()
        {
            using var baseKey = RegistryKey.OpenBaseKey(this.hive, this.view);
            baseKey.DeleteSubKeyTree(this.path, false);
        }
    }
}
