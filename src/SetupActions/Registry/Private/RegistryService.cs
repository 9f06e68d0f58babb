/*
 * Runs the registry upgrade service's server and client local-machine upgrades. Any non-fatal
 * failure is logged and then rethrown, so the caller, such as the install or upgrade actions,
 * chooses the exit code.
 */
using System;
using Axis.Core.Logging;
using CA.Core.RegistryUpgrade;

namespace SetupActions.Registry.Private
{
    internal class RegistryService : IRegistryService
    {
        private readonly IRegistryUpgradeService registryUpgradeService;

        public RegistryService(IRegistryUpgradeService registryUpgradeService)
        {
            this.registryUpgradeService = registryUpgradeService;
        }

        public void InstallOrUpgradeServerRegistry()
        {
            try
            {
                this.registryUpgradeService.UpgradeServer();
            }
            catch (System.Exception e) when (e.IsNotFatal())
            {
                Log.Error("Unable to complete all actions. {0}", e);
                // A bare throw keeps the original stack trace, and the caller's own catch logs the
                // exception a second time.
                throw;
            }
        }

        public void InstallOrUpgradeClientLocalMachineRegistry()
        {
            try
            {
                this.registryUpgradeService.UpgradeClientLocalMachine();
            }
            catch (System.Exception e) when (e.IsNotFatal())
            {
                Log.Error("Unable to complete all actions. {0}", e);
                throw;
            }
        }
    }
}
