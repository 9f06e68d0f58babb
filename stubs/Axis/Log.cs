// Stand-in for the maker's Axis library: the logging facade, handing on to log4net.
using System;
using System.Globalization;
using log4net;

namespace Axis.Core.Logging
{
    public static class Log
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Log));

        public static void Debug(string format, params object[] args)
        {
            Logger.Debug(Format(format, args));
        }

        public static void Info(string format, params object[] args)
        {
            Logger.Info(Format(format, args));
        }

        public static void Warn(string format, params object[] args)
        {
            Logger.Warn(Format(format, args));
        }

        public static void Error(string format, params object[] args)
        {
            Logger.Error(Format(format, args));
        }

        public static void Error(Exception exception)
        {
            Logger.Error(exception.Message, exception);
        }

        public static void Fatal(string format, params object[] args)
        {
            Logger.Fatal(Format(format, args));
        }

        private static string Format(string format, object[] args)
        {
            return args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
