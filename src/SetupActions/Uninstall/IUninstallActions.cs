namespace SetupActions.Uninstall
{
    /// <summary>
    /// Provides uninstall actions.
    /// </summary>
    public interface IUninstallActions
    {
        /// <summary>
        /// Executes uninstall actions.
        /// </summary>
        /// <param name="arguments">
        /// Arguments are expected to have following entries:
        /// Executable path at index 0,
        /// Component list at index 1.
        /// </param>
        int Run(string[] arguments);
    }
}
