/*
 * Declares running upgrade actions from an argument array, returning an exit code.
 */
namespace SetupActions.Upgrades
{
    public interface IUpgradeActions
    {
        int Run(string[] arguments);
    }
}
