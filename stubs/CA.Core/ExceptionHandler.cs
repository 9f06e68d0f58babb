// Stand-in for the product's CA.Core library: logs the exceptions that nothing caught.
using System;
using System.Threading.Tasks;
using Axis.Core.Logging;

namespace CA.Core.Diagnostics
{
    public static class ExceptionHandler
    {
        public static void ActivateExceptionListeners(Action<Exception> onException)
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Report((Exception)e.ExceptionObject, onException);
            TaskScheduler.UnobservedTaskException += (sender, e) => Report(e.Exception, onException);
        }

        private static void Report(Exception exception, Action<Exception> onException)
        {
            Log.Fatal("Unhandled exception: {0}", exception);
            onException?.Invoke(exception);
        }
    }
}
