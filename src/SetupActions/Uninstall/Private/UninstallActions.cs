/*
 * Removes registry data for the components named in the argument list while keeping persistent
 * telemetry values. For the server it deletes the server base key in both the 64-bit and 32-bit
 * local-machine views, plus the update-agent deployment key. For the client it deletes the client
 * base key in both views of both local machine and current user. Each cleanup is wrapped so that
 * the telemetry values for the product type are read first and written back afterwards. The exit
 * code is 1 for invalid arguments, 2 on a non-fatal exception, and 0 otherwise.
 */
using Axis.Core.Contracts;
using CA.Core;
using CA.Core.RegistryAccess;
using CA.Core.Telemetering;
using Microsoft.Win32;
using System;
using System.Linq;
using static Axis.Core.Logging.Log;

namespace SetupActions.Uninstall.Private
{
    internal class UninstallActions : IUninstallActions
    {
        private readonly IRegistryAccessorFactory registryAccessorFactory;
        private readonly IKnownRegistryPaths knownRegistryPaths;
        private readonly IKnownRegistryKeys knownRegistryKeys;
        private readonly ITelemetryRegistryIO telemetryRegistryIO;

        public UninstallActions(IRegistryAccessorFactory registryAccessorFactory, IKnownRegistryPaths knownRegistryPaths, IKnownRegistryKeys knownRegistryKeys, ITelemetryRegistryIO telemetryRegistryIO)
        {
            Parameter.RequiresNotNull(registryAccessorFactory, nameof(registryAccessorFactory));

            this.registryAccessorFactory = registryAccessorFactory;
            this.knownRegistryPaths = knownRegistryPaths;
            this.knownRegistryKeys = knownRegistryKeys;
            this.telemetryRegistryIO = telemetryRegistryIO;
        }

        public int Run(string[] arguments)
        {
            // Needs only the executable path and the component list. Invalid input returns 1
            // without logging an error.
            if (arguments.Length < 2 || ComponentsHelper.IsComponentList(arguments[1]) == false)
            {
                return 1;
            }

            var componentNames = ComponentsHelper.ToComponentList(arguments[1]);

            try
            {
                // The server is cleaned before the client; if the server cleanup throws, the
                // client cleanup is skipped and 2 is returned.
                if (componentNames.Contains(KnownComponentNames.ServerApplication))
                {
                    CleanUpRegistry(AxisProductType.DSRA, CleanUpServerRegistry);
                }

                if (componentNames.Contains(KnownComponentNames.ClientApplication))
                {
                    CleanUpRegistry(AxisProductType.AC, CleanUpClientRegistry);
                }
            }
            catch (Exception e) when (e.IsNotFatal())
            {
                Error("Failed while performing uninstall actions. {0}", e);
                return 2;
            }

            return 0;
        }

        /// <summary>
        /// The order matters: values are read before the cleanup deletes the keys that may hold
        /// them, and they are written back afterwards so they survive. If the cleanup throws, the
        /// restore step is not reached.
        /// </summary>
        private void CleanUpRegistry(AxisProductType productType, Action cleanUpRegistry)
        {
            Info("Backing up persistent telemetry registry values");
            var telemetryRegistryValues = this.telemetryRegistryIO.GetPersistentValues(productType);

            cleanUpRegistry();

            Info("Restoring persistent telemetry registry values");
            this.telemetryRegistryIO.SetPersistentValues(productType, telemetryRegistryValues);
        }

        private void CleanUpClientRegistry()
        {
            Info("Cleaning up client registry");

            // Each hive and view pair gets its own accessor, so all four copies of the client key
            // are deleted.
            var registry64 = registryAccessorFactory.CreateLocal64(knownRegistryPaths.ClientBasePath);
            var registry64CurrentUser = registryAccessorFactory.Create(RegistryHive.CurrentUser, RegistryView.Registry64, knownRegistryPaths.ClientBasePath);
            var registry32 = registryAccessorFactory.CreateLocal32(knownRegistryPaths.ClientBasePath);
            var registry32CurrentUser = registryAccessorFactory.Create(RegistryHive.CurrentUser, RegistryView.Registry32, knownRegistryPaths.ClientBasePath);
            registry32.DeleteRootKey();
            registry64.DeleteRootKey();
            registry32CurrentUser.DeleteRootKey();
            registry64CurrentUser.DeleteRootKey();

            Info("Finished cleaning up client registry");
        }

        private void CleanUpServerRegistry()
        {
            Info("Cleaning up server registry");

            var serverRegistry64 = registryAccessorFactory.CreateLocal64(knownRegistryPaths.ServerBasePath);
            var serverRegistry32 = registryAccessorFactory.CreateLocal32(knownRegistryPaths.ServerBasePath);

            Info("Deleting root keys '{0}'.", knownRegistryPaths.ServerBasePath);
            serverRegistry32.DeleteRootKey();
            serverRegistry64.DeleteRootKey();

            // The deployment key itself is used as the accessor's base path, so DeleteRootKey
            // removes that key, in the 64-bit view only.
            var deploymentRegistryAccessor = registryAccessorFactory.CreateLocal64(knownRegistryKeys.ServerUpdateAgentDeployment);
            Info("Deleting ACS Deployment in AXIS Update Service '{0}'", knownRegistryKeys.ServerUpdateAgentDeployment);
            deploymentRegistryAccessor.DeleteRootKey();

            Info("Finished cleaning up server registry");
        }
    }
}
