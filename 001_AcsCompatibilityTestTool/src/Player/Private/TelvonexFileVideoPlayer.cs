/*
 * Finds every .asf file under an output folder, including subfolders, and starts the given player
 * executable once with all of them as its arguments. When nothing is found, it logs an error and
 * starts no process.
 */
namespace AcsCompatibilityTestTool.Player.Private
{
    using System.Diagnostics;
    using System.Linq;
    using System.Globalization;
    using System.IO;

    using Telvonex.Core.Logging;

    public class TelvonexFileVideoPlayer : IVideoPlayer
    {
        public void PlayOutputFiles(string telvonexFilePlayerPath, string fileLocation)
        {
            var allVideoFilesInOutputDirectory = 
                FindVideoFilesInOutputDirectory(fileLocation);

            // An empty or all-subfolders-without-asf directory ends here before any process is
            // started.
            if (allVideoFilesInOutputDirectory.Any() == false)
            {
                Log.Error("No video files found.");
                return;
            }

            // Each full path is quoted so spaces survive, e.g. C:\out\a.asf and C:\out\s\b.asf
            // become "C:\out\a.asf" "C:\out\s\b.asf".
            var telvonexFilePlayerArguments = string.Join(" ", allVideoFilesInOutputDirectory.Select(@file => "\"" + @file + "\""));
            Process.Start(telvonexFilePlayerPath, telvonexFilePlayerArguments);
        }
        
        private string[] FindVideoFilesInOutputDirectory(string outputLocation)
        {
            var outputDirectory = new DirectoryInfo(outputLocation);
            // A missing folder makes enumeration throw rather than return an empty list.
            return outputDirectory.
                EnumerateFiles(
                    string.Format(CultureInfo.InvariantCulture, "*.{0}", "asf"),
                    SearchOption.AllDirectories).
                Select(@file => @file.FullName).ToArray();
        }     
    }
}
