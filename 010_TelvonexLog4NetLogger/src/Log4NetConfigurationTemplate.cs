using System;
using System.IO;
using System.Xml;
using log4net.Config;

namespace Telvonex.Log4NetLogger
{
    /// <summary>
    /// A log4net configuration file whose text holds the placeholders ${name} (the log's name)
    /// and ${outputDirectory}; resolving fills them in, activating hands the result to log4net.
    /// </summary>
    public class Log4NetConfigurationTemplate
    {
        private readonly string template;

        private Log4NetConfigurationTemplate(string template)
        {
            this.template = template;
        }

        public static Log4NetConfigurationTemplate GetConfigurationTemplate(string fileName, string directory)
        {
            return new Log4NetConfigurationTemplate(File.ReadAllText(Path.Combine(directory, fileName)));
        }

        public Log4NetConfiguration Resolve(string name, string outputDirectory)
        {
            var text = template
                .Replace("${name}", name)
                .Replace("${outputDirectory}", outputDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            return new Log4NetConfiguration(text);
        }
    }

    /// <summary>
    /// A resolved log4net configuration.
    /// </summary>
    public class Log4NetConfiguration
    {
        private readonly string xml;

        internal Log4NetConfiguration(string xml)
        {
            this.xml = xml;
        }

        public void Activate()
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            XmlConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Log4NetConfiguration).Assembly), document.DocumentElement);
        }
    }
}
