namespace SetupActions.Install
{
    /// <summary>
    /// Provides install actions.
    /// </summary>
    public interface IInstallActions
    {
        /// <summary>
        /// Executes install actions.
        /// </summary>
        /// <param name="arguments">
        /// Arguments are expected to have following entries:
        /// Executable path at index 0,
        /// Component list at index 1,
        /// Language culture at index 2.
        /// </param>
        int Run(string[] arguments);
    }
}
