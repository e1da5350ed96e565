/*
 * Bundles a test run's output into one zip file. It first deletes any zip already at the target
 * path, because ZipFile.CreateFromDirectory fails on an existing file. It then copies the
 * application and test logs into the test instance directory, overwriting earlier copies, and
 * finally zips that directory's contents.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;
using AcsCtt.Core.Location;

namespace AcsCtt.Core.Packaging.Private
{
    internal class OutputPackagerService : IOutputPackagerService
    {
        public async Task PackageAsync(Locations locations)
        {
            Log.Info("Packaging output into zip-file");

            RemoveOldZipFileIfExisting(locations);

            await CopyLogFilesIntoTestInstanceDirectoryAsync(locations);
            await LongRunningTask.Run(() => CreateZipFile(locations));

            Log.Info($"Output packaged successfully into '{locations.OutputResultFilePath}'");
        }

        private static async Task CopyLogFilesIntoTestInstanceDirectoryAsync(Locations locations)
        {
            await CopyFileAsync(locations.ApplicationLogFilePath, locations.TestInstanceDirectory);
            await CopyFileAsync(locations.TestLogFilePath, locations.TestInstanceDirectory);
        }

        private static async Task CopyFileAsync(string filePath, string destination)
        {
            await LongRunningTask.Run(
                () =>
                {
                    FileInfo file = new FileInfo(filePath);

                    if (file.Exists)
                    {
                        file.CopyTo(Path.Combine(destination, file.Name), true);
                        return;
                    }

                    // A missing log file only produces a warning, so packaging goes on without it.
                    Log.Warn("Unable to copy log file {0}, it does not exist.", filePath);
                });
        }

        private static void CreateZipFile(Locations locations)
        {
            // includeBaseDirectory false puts the directory's files at the root of the archive
            // rather than under a folder named after the run id.
            ZipFile.CreateFromDirectory(locations.TestInstanceDirectory, locations.OutputResultFilePath,
                CompressionLevel.Optimal, false);
        }

        private static void RemoveOldZipFileIfExisting(Locations locations)
        {
            if (File.Exists(locations.OutputResultFilePath))
            {
                File.Delete(locations.OutputResultFilePath);
            }
        }
    }
}
