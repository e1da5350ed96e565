/*
 * Derives the paths of a test run from the user's path parameters, the output directory and the
 * run's id. The per-run files (traffic capture, XML report and device report) go into
 * outputDirectory/<id>. The two log paths are taken unchanged from the parameters. The zip target
 * falls back to the current directory and a name made from the device address.
 */
using System;
using System.IO;
using AcsCtt.Core.DeviceTester;

namespace AcsCtt.Core.Location
{
    internal static class LocationsBuilder
    {
        internal static Locations Build(CompatibilityTesterParameters testParameters, string outputDirectory,
            Guid toolGeneratedId)
        {
            string outputResultFilePath = GetOutputResultFilePath(testParameters.PathParameters.OutputResultFilePath,
                GetDefaultOutputDirectory(), GetDefaultOutputFileName(testParameters));

            string testInstanceDirectory = Path.Combine(outputDirectory, toolGeneratedId.ToString());

            string applicationLogFilePath = testParameters.PathParameters.ApplicationLogFilePath;
            string testLogFilePath = testParameters.PathParameters.TestLogFilePath;
            string networkTrafficLogFilePath = Path.Combine(testInstanceDirectory, LocationConstants.NetworkTrafficLogFile);
            string reportFilePath = Path.Combine(testInstanceDirectory, LocationConstants.ReportFile);
            string deviceReportFilePath = Path.Combine(testInstanceDirectory, LocationConstants.DeviceReportFile);

            return new Locations(outputResultFilePath, applicationLogFilePath, testLogFilePath, testInstanceDirectory,
                networkTrafficLogFilePath, reportFilePath, deviceReportFilePath);
        }

        private static string GetOutputResultFilePath(string userDefinedOutputPath, string defaultOutputDirectory, string defaultOutputFileName)
        {
            if (userDefinedOutputPath == null)
            {
                return Path.Combine(defaultOutputDirectory, defaultOutputFileName);
            }

            if (IsEmptyString(Path.GetPathRoot(userDefinedOutputPath)))
            {
                userDefinedOutputPath = Path.Combine(defaultOutputDirectory, userDefinedOutputPath);
            }

            // A name without an extension is treated as a directory, and a trailing separator
            // leaves the file name empty. A relative "out.v2" has the extension .v2, so it is kept
            // as a file path.
            if (IsEmptyString(Path.GetFileName(userDefinedOutputPath)) || IsEmptyString(Path.GetExtension(userDefinedOutputPath)))
            {
                return Path.Combine(userDefinedOutputPath, defaultOutputFileName);
            }

            return userDefinedOutputPath;
        }

        private static string GetDefaultOutputDirectory()
        {
            return Environment.CurrentDirectory;
        }

        private static string GetDefaultOutputFileName(CompatibilityTesterParameters parameters)
        {
            return parameters.Device.Address + ".zip";
        }

        private static bool IsEmptyString(string text)
        {
            return text.Length == 0;
        }
    }
}
