namespace SetupActions.Registry
{
    /// <summary>
    /// Registry setup steps shared by the install and upgrade actions.
    /// </summary>
    public interface IRegistryService
    {
        /// <summary>
        /// Creates the registry root if not already present and inserts the new app version if necessary.
        /// All values are updated to reflect the current installation.
        /// </summary>
        void InstallOrUpgradeServerRegistry();

        void InstallOrUpgradeClientLocalMachineRegistry();
    }
}
