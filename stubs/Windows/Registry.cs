// Stand-in for the Windows registry (Microsoft.Win32): a key is a folder under <stand-in root>/registry/<hive>/,
// a value is a file in it whose first line is its kind. Views share one tree.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Windows;

namespace Microsoft.Win32
{
    public enum RegistryHive
    {
        CurrentUser,
        LocalMachine
    }

    public enum RegistryView
    {
        Default,
        Registry64,
        Registry32
    }

    public enum RegistryValueKind
    {
        String,
        DWord
    }

    public static class Registry
    {
        public static readonly RegistryKey CurrentUser = new RegistryKey(RegistryHive.CurrentUser.ToString());

        public static readonly RegistryKey LocalMachine = new RegistryKey(RegistryHive.LocalMachine.ToString());
    }

    public sealed class RegistryKey : IDisposable
    {
        private readonly string path;

        internal RegistryKey(string path)
        {
            this.path = path;
        }

        private string Folder
        {
            get { return StandInRoot.PathOf(Path.Combine("registry", this.path)); }
        }

        public static RegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view)
        {
            return new RegistryKey(hKey.ToString());
        }

        /// <summary>
        /// The writable flag is ignored, so a key opened read-only still accepts SetValue, unlike
        /// Windows, which then throws UnauthorizedAccessException.
        /// </summary>
        public RegistryKey OpenSubKey(string name, bool writable)
        {
            var subKey = this.SubKey(name);
            return Directory.Exists(subKey.Folder) ? subKey : null;
        }

        public RegistryKey CreateSubKey(string subkey)
        {
            var subKey = this.SubKey(subkey);
            Directory.CreateDirectory(subKey.Folder);
            return subKey;
        }

        public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey)
        {
            var folder = this.SubKey(subkey).Folder;
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            else if (throwOnMissingSubKey)
            {
                throw new ArgumentException("The subkey does not exist: " + subkey);
            }
        }

        public string[] GetValueNames()
        {
            return Directory.GetFiles(this.Folder).Select(Path.GetFileName).ToArray();
        }

        public object GetValue(string name, object defaultValue)
        {
            var file = Path.Combine(this.Folder, name);
            if (!File.Exists(file))
            {
                return defaultValue;
            }

            var lines = File.ReadAllText(file).Split('\n', 2);
            return Enum.Parse<RegistryValueKind>(lines[0]) == RegistryValueKind.DWord ? int.Parse(lines[1], CultureInfo.InvariantCulture) : lines[1];
        }

        public void SetValue(string name, object value)
        {
            this.SetValue(name, value, value is int ? RegistryValueKind.DWord : RegistryValueKind.String);
        }

        public void SetValue(string name, object value, RegistryValueKind valueKind)
        {
            if (!Directory.Exists(this.Folder))
            {
                throw new IOException("The key has been deleted: " + this.path);
            }

            File.WriteAllText(Path.Combine(this.Folder, name), valueKind + "\n" + Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Key names become folder paths, so key and value names are case-sensitive wherever the
        /// file system is, unlike the Windows registry.
        /// </summary>
        private RegistryKey SubKey(string name)
        {
            return new RegistryKey(Path.Combine(this.path, name.Replace('\\', Path.DirectorySeparatorChar)));
        }
    }
}
