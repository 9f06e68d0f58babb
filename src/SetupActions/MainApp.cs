/*
 * Entry point: registers settings, sets up logging, and builds the dependency container. It then
 * runs the ActionHandler built for the command-line arguments and returns its exit code. Settings
 * come first because both the log folder and later actions read ILocations and IProductInformation
 * from them.
 */
using Axis.Core.Logging;
using Axis.DependencyInjection;
using Axis.Log4NetLogger;
using CA.Core;
using CA.Core.ApplicationSettings;
using CA.Core.Diagnostics;
using CA.Core.Environments;
using CA.Core.Threading;
using System;
using System.Threading.Tasks;
using AcsConfig.ApplicationSettings;

namespace SetupActions
{
    public static class MainApp
    {
        private static readonly string InstallLogFileName = "ACSSetup";

        public static async Task<int> Main(string[] args)
        {
            RegisterSettings();
            Log4NetConfigurationTemplate.GetConfigurationTemplate("log4net.config", AxisEnvironment.ProductDataPath)
                .Resolve(
                    InstallLogFileName,
                    SettingsService.Get<ILocations>().InstallationLogFolderPathCurrentVersion)
                .Activate();

            // Called before any action runs, so that the exception listeners are active for the
            // whole run.
            ExceptionHandler.ActivateExceptionListeners(null);

            var container = SetupContainer();

            Log.Debug("Perform actions.");

            try
            {
                // The container supplies the action interfaces, and the factory adds the raw
                // arguments when it is called.
                var actionHandlerCreator = container.Resolve<Func<string[], ActionHandler>>();
                var actionHandler = actionHandlerCreator(args);
                return await actionHandler.RunAsync();
            }
            catch (Exception e)
            {
                // Any exception escaping an action ends here and becomes exit code 1.
                Log.Fatal($"An unexpected error occured: {e}");
                return 1;
            }
        }

        private static IContainer SetupContainer()
        {
            var builder = new ContainerBuilder();

            builder.ExcludedTypes(typeof(IStoppablePartialResult<>));
            // Scans these assemblies for types to register. Generic IStoppablePartialResult types
            // are excluded first.
            builder.RegisterAllTypesInAssemblies("CA.Core", "AcsConfig");
            builder.RegisterAllTypesInAssemblies("SetupActions");

            return builder.Build();
        }

        private static void RegisterSettings()
        {
            SettingsService.Init();
            var info = new AcsProductInformation(AxisProductType.ServerApplication);
            var paths = new SetupActionsDynamicPaths();
            var locations = new AcsLocations(info, paths);

            SettingsService.Register<IProductInformation>(info);
            SettingsService.Register<ILocations>(locations);
        }
    }
}
