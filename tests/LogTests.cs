/*
 * Checks that a log4net configuration template, once resolved with a name and an output directory
 * and then activated, sends messages logged through the static Log to a file named after the
 * resolved name.
 */
using System.IO;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Log4NetLogger;
using Xunit;

namespace Tests
{
    public class LogTests
    {
        [Fact]
        public async Task ResolvedTemplateWritesMessagesOfTheStaticLogToTheNamedFile()
        {
            var directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, "log4net.config"),
                "<log4net><appender name=\"file\" type=\"log4net.Appender.FileAppender\"><file value=\"${outputDirectory}${name}.log\" />" +
                "<layout type=\"log4net.Layout.PatternLayout\"><conversionPattern value=\"%level %logger %message%newline\" /></layout></appender>" +
                "<root><level value=\"ALL\" /><appender-ref ref=\"file\" /></root></log4net>");

            // Resolve fills ${name} with "Test" and ${outputDirectory} with the temp directory, so
            // the appender writes directory/Test.log; Activate must run before anything is logged.
            Log4NetConfigurationTemplate.GetConfigurationTemplate("log4net.config", directory).Resolve("Test", directory).Activate();
            await Log.Context(async () =>
            {
                // Yield makes the message come from a continuation after an await inside the
                // Log.Context callback, not from its synchronous start.
                await Task.Yield();
                Log.Info("run {0}", 7);
            });
            // Shutting the repository down closes the file appender, so the whole file can be read
            // afterwards.
            log4net.LogManager.ShutdownRepository(typeof(Log).Assembly);

            var text = File.ReadAllText(Path.Combine(directory, "Test.log"));
            Assert.Contains("INFO Tests.LogTests run 7", text);
        }
    }
}
