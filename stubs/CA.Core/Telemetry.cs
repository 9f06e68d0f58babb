// Stand-in for the product's CA.Core library: the telemetry values kept in the registry, and the telemetry
// service, which here only logs.
using System;
using System.Collections.Generic;
using System.Linq;
using Axis.Core.Logging;
using CA.Core.RegistryAccess;
using Microsoft.Win32;

namespace CA.Core.Telemetering
{
    public enum TelemetryCategory
    {
        Plugin
    }

    /// <summary>
    /// Reads and writes the telemetry values that outlive an uninstallation.
    /// </summary>
    public interface ITelemetryRegistryIO
    {
        /// <summary>
        /// Gets the values under the product's Telemetry key, empty where there are none.
        /// </summary>
        IDictionary<string, object> GetPersistentValues(AxisProductType productType);

        /// <summary>
        /// Writes the values under the product's Telemetry key.
        /// </summary>
        void SetPersistentValues(AxisProductType productType, IDictionary<string, object> values);
    }

    public static class Telemetry
    {
        public static void Exception(TelemetryCategory category, Exception exception)
        {
            Log.Error("Telemetry {0}: {1}", category, exception);
        }
    }

    internal class TelemetryRegistryIO : ITelemetryRegistryIO
    {
        private readonly IKnownRegistryPaths knownRegistryPaths;

        public TelemetryRegistryIO(IKnownRegistryPaths knownRegistryPaths)
        {
            this.knownRegistryPaths = knownRegistryPaths;
        }

        public IDictionary<string, object> GetPersistentValues(AxisProductType productType)
        {
            using var key = Registry.LocalMachine.OpenSubKey(this.TelemetryPath(productType), false);
            return key?.GetValueNames().ToDictionary(name => name, name => key.GetValue(name, null)) ?? new Dictionary<string, object>();
        }

        public void SetPersistentValues(AxisProductType productType, IDictionary<string, object> values)
        {
            if (values.Count == 0)
            {
                return;
            }

            using var key = Registry.LocalMachine.CreateSubKey(this.TelemetryPath(productType));
            foreach (var value in values)
            {
                key.SetValue(value.Key, value.Value);
            }
        }

        private string TelemetryPath(AxisProductType productType)
        {
            return (productType == AxisProductType.AC ? this.knownRegistryPaths.ClientBasePath : this.knownRegistryPaths.ServerBasePath) + @"\Telemetry";
        }
    }
}
