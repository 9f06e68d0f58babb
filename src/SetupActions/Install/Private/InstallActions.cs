/*
 * Validates the setup arguments and applies registry setup for each requested component. For the
 * client application it runs the client local-machine install or upgrade, then writes the language
 * from arguments[2] under the client base path. The server application gets the same two steps
 * with the server registry and server language key. Both registry accessors are created once in
 * the constructor and reused by Run. The exit code is 1 for bad arguments, 2 if a non-fatal
 * exception stops the steps, and 0 on success.
 */
using System;
using CA.Core.RegistryAccess;
using SetupActions.Registry;
using Axis.Core.Contracts;
using static Axis.Core.Logging.Log;
using System.Linq;

namespace SetupActions.Install.Private
{
    internal class InstallActions : IInstallActions
    {
        private readonly IRegistryService registryService;
        private readonly IKnownRegistryKeys knownRegistryKeys;

        private readonly IRegistryAccessor clientRegistry;
        private readonly IRegistryAccessor serverRegistry;

        /// <summary>
        /// Only the factory is null-checked; the accessors are built here, so both base paths are
        /// fixed when the object is constructed.
        /// </summary>
        public InstallActions(IRegistryService registryService, IRegistryAccessorFactory registryAccessorFactory, IKnownRegistryPaths knownRegistryPaths, IKnownRegistryKeys knownRegistryKeys)
        {
            Parameter.RequiresNotNull(registryAccessorFactory, nameof(registryAccessorFactory));

            this.registryService = registryService;
            this.knownRegistryKeys = knownRegistryKeys;

            this.clientRegistry = registryAccessorFactory.CreateLocal(knownRegistryPaths.ClientBasePath);
            this.serverRegistry = registryAccessorFactory.CreateLocal(knownRegistryPaths.ServerBasePath);
        }

        public int Run(string[] arguments)
        {
            // arguments[0] is never read. Index 1 must parse as a component list and index 2
            // supplies the language, so fewer than three entries fail here.
            if (arguments.Length < 3
                || ComponentsHelper.IsComponentList(arguments[1]) == false)
            {
                Error("Invalid arguments to install actions.");
                return 1; // ERROR_INVALID_FUNCTION
            }

            var componentNames = ComponentsHelper.ToComponentList(arguments[1]);

            try
            {
                // The client runs before the server; if a client step throws, the server steps are
                // skipped.
                if (componentNames.Contains(KnownComponentNames.ClientApplication))
                {
                    this.registryService.InstallOrUpgradeClientLocalMachineRegistry();

                    this.clientRegistry.Set(this.knownRegistryKeys.ClientLanguage, arguments[2]);
                }

                if (componentNames.Contains(KnownComponentNames.ServerApplication))
                {
                    this.registryService.InstallOrUpgradeServerRegistry();

                    this.serverRegistry.Set(this.knownRegistryKeys.ServerLanguage, arguments[2]);
                }
            }
            catch (Exception e) when (e.IsNotFatal())
            {
                // Steps that already succeeded stay applied, because nothing is rolled back.
                Error("Failed to perform all install actions. {0}", e);
                return 2;
            }

            Info("Completed install actions");
            return 0;
        }
    }
}
