/*
 * Holds the file and directory paths one test run reads or writes, as built by LocationsBuilder.
 * All of them are fixed at construction except OutputResultFilePath, the zip target, which
 * UpdateOutputResultFilePath can replace.
 */
namespace AcsCtt.Core.Location
{
    public class Locations
    {
        public string OutputResultFilePath { get; private set; }
        public string ApplicationLogFilePath { get; }
        public string TestLogFilePath { get; }
        public string TestInstanceDirectory { get; }
        public string NetworkTrafficLogFilePath { get; }
        public string ReportFilePath { get; }
        public string DeviceReportFilePath { get; }

        public Locations(string outputResultFilePath, string applicationLogFilePath, string testLogFilePath,
            string testInstanceDirectory, string networkTrafficLogFilePath, string reportFilePath, string deviceReportFilePath)
        {
            OutputResultFilePath = outputResultFilePath;
            ApplicationLogFilePath = applicationLogFilePath;
            TestLogFilePath = testLogFilePath;
            TestInstanceDirectory = testInstanceDirectory;
            NetworkTrafficLogFilePath = networkTrafficLogFilePath;
            ReportFilePath = reportFilePath;
            DeviceReportFilePath = deviceReportFilePath;
        }

        /// <summary>
        /// Packaging deletes and then writes the zip at OutputResultFilePath, so a new path only
        /// takes effect if it is set before packaging runs.
        /// </summary>
        public void UpdateOutputResultFilePath(string outputPath)
        {
            OutputResultFilePath = outputPath;
        }
    }
}
