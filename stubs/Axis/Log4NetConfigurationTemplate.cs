// Stand-in for the maker's Axis library: a log4net configuration file whose log file name and folder are filled in.
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using log4net;
using log4net.Config;

namespace Axis.Log4NetLogger
{
    public class Log4NetConfigurationTemplate
    {
        private readonly string configuration;

        private Log4NetConfigurationTemplate(string configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// Reads <paramref name="fileName"/> from <paramref name="folder"/>, else from beside the program.
        /// </summary>
        public static Log4NetConfigurationTemplate GetConfigurationTemplate(string fileName, string folder)
        {
            var path = Path.Combine(folder, fileName);
            if (!File.Exists(path))
            {
                path = Path.Combine(AppContext.BaseDirectory, fileName);
            }

            return new Log4NetConfigurationTemplate(File.ReadAllText(path));
        }

        public Log4NetConfigurationTemplate Resolve(string logFileName, string logFolder)
        {
            return new Log4NetConfigurationTemplate(this.configuration
                .Replace("$$LOGFILENAME$$", logFileName, StringComparison.Ordinal)
                .Replace("$$LOGFOLDER$$", logFolder, StringComparison.Ordinal));
        }

        public void Activate()
        {
            var document = new XmlDocument();
            document.LoadXml(this.configuration);
            XmlConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()), document.DocumentElement);
        }
    }
}
