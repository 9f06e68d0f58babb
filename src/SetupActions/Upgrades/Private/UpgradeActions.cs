/*
 * Reapplies registry setup for the components named in arguments[1] during an upgrade. Unlike
 * install, the language in arguments[2] is optional. The language is written before the registry
 * upgrade rather than after it. Accessors are created inside Run for each call, and the client is
 * handled before the server. The exit code is 1 for invalid arguments, 2 if a non-fatal exception
 * interrupts the steps, and 0 on success.
 */
using System;
using System.Linq;
using static Axis.Core.Logging.Log;
using CA.Core.RegistryAccess;
using SetupActions.Registry;

namespace SetupActions.Upgrades.Private
{
    using Axis.Core.Contracts;

    internal class UpgradeActions : IUpgradeActions
    {
        private readonly IRegistryService registryService;
        private readonly IRegistryAccessorFactory registryAccessorFactory;
        private readonly IKnownRegistryPaths knownRegistryPaths;
        private readonly IKnownRegistryKeys knownRegistryKeys;

        public UpgradeActions(IRegistryService registryService, IRegistryAccessorFactory registryAccessorFactory, IKnownRegistryPaths knownRegistryPaths, IKnownRegistryKeys knownRegistryKeys)
        {
            Parameter.RequiresNotNull(registryService, nameof(registryService));
            Parameter.RequiresNotNull(registryAccessorFactory, nameof(registryAccessorFactory));

            this.registryService = registryService;
            this.registryAccessorFactory = registryAccessorFactory;
            this.knownRegistryPaths = knownRegistryPaths;
            this.knownRegistryKeys = knownRegistryKeys;
        }

        public int Run(string[] arguments)
        {
            // Only two entries are required, and index 2 is read only when it is present.
            if (!GuardValidArguments(arguments))
            {
                Error("Invalid arguments for UpgradeActions");
                return 1;
            }

            // Every argument is logged, including the executable path at index 0.
            Info($"Starting UpgradeActions with arguments {string.Join(", ", arguments)}");
            var componentNames = ComponentsHelper.ToComponentList(GetComponentNames(arguments));

            try
            {
                if (componentNames.Contains(KnownComponentNames.ClientApplication))
                {
                    var localMachineRegistry = registryAccessorFactory.CreateLocal(knownRegistryPaths.ClientBasePath);
                    // With exactly two arguments the stored language is left unchanged. For
                    // example, [path, list] upgrades the registry without touching ClientLanguage.
                    if (arguments.Length > 2)
                    {
                        localMachineRegistry.Set(knownRegistryKeys.ClientLanguage, GetLanguage(arguments));
                    }

                    // Because the language is set first, a failure writing it skips this upgrade
                    // and the server steps, and 2 is returned.
                    this.registryService.InstallOrUpgradeClientLocalMachineRegistry();
                }

                if (componentNames.Contains(KnownComponentNames.ServerApplication))
                {
                    var serverRegistry = registryAccessorFactory.CreateLocal(knownRegistryPaths.ServerBasePath);
                    if (arguments.Length > 2)
                    {
                        serverRegistry.Set(knownRegistryKeys.ServerLanguage, GetLanguage(arguments));
                    }

                    this.registryService.InstallOrUpgradeServerRegistry();
                }
            }
            catch (Exception e) when (e.IsNotFatal())
            {
                Error("Unable to complete all upgrade actions. {0}", e);
                return 2;
            }

            Info("Completed upgrade actions");
            return 0;
        }

        /// <summary>
        /// The length is checked before indexing, so GetComponentNames never reads past the end of
        /// the array.
        /// </summary>
        private static bool GuardValidArguments(string[] arguments)
        {
            if (arguments.Length < 2)
            {
                return false;
            }

            return ComponentsHelper.IsComponentList(GetComponentNames(arguments));
        }

        /// <summary>
        /// These helpers keep the argument positions in one place: index 1 holds the components and
        /// index 2 holds the language.
        /// </summary>
        private static string GetLanguage(string[] arguments)
        {
            return arguments[2];
        }

        private static string GetComponentNames(string[] arguments)
        {
            return arguments[1];
        }
    }
}
