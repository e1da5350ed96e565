/*
 * Carries the user-supplied paths. A null OutputResultFilePath makes LocationsBuilder use the
 * current directory and a default zip name, while the two log paths are used as given.
 */
namespace AcsCtt.Core.Location
{
    public class PathParameters
    {
        public string OutputResultFilePath { get; }
        public string ApplicationLogFilePath { get; }
        public string TestLogFilePath { get; }

        public PathParameters(string outputResultFilePath, string applicationLogFilePath, string testLogFilePath)
        {
            OutputResultFilePath = outputResultFilePath;
            ApplicationLogFilePath = applicationLogFilePath;
            TestLogFilePath = testLogFilePath;
        }
    }
}
