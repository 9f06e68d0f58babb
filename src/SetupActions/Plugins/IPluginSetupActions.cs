/*
 * Declares asynchronous uninstallation of plugins found under a folder.
 */
using System.Threading.Tasks;

namespace SetupActions.Plugins
{
    public interface IPluginSetupActions
    {
        Task<int> UninstallAsync(string installedPluginsFolderPath);
    }
}
