/*
 * Runs one device compatibility test through ICompatibilityTesterService and raises TestCompleted
 * when the run finishes. StartTestAsync builds an ONVIF device on port 80 with optional
 * credentials, along with the output, application log and test log paths. It then clears the
 * previous output folder, initializes the tester and runs the tests in that order. The test log
 * goes to the same temp output folder that App resolves log4net into.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AcsCtt.Core.DeviceTester;
using AcsCtt.Core.Location;
using AcsCtt.Core.Output;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Telvonex.Onvif;

namespace AcsCompatibilityTestTool.Wizard
{
    [SingleInstance]
    public class CttService : ICttService
    {
        private readonly ICompatibilityTesterService compatibilityService;

        private const string AcsCttOutput = "AcsCttOutput";

        private const string ApplicationLogFileName = "Application.log";

        private const string TestLogFileName = "Test.log";

        /// <summary>
        /// Raised only after both InitializeAsync and RunTestsAsync complete. It is not raised if
        /// either throws or is cancelled.
        /// </summary>
        public event EventHandler<EventArgs> TestCompleted;

        public CttService(ICompatibilityTesterService compatibilityService)
        {
            this.compatibilityService = compatibilityService;
        }

        public async Task StartTestAsync(string address, string outputPath, CancellationToken token, string user = "", string password = "")
        {
            var subAppOutDirectory = Path.Combine(Path.GetTempPath(), AcsCttOutput);
            var applicationLog = Path.Combine(GetApplicationDirectory(), ApplicationLogFileName);
            var testLog = Path.Combine(subAppOutDirectory, TestLogFileName);
            NetworkCredential credentials = null;
            // Credentials are attached only when a user name is given. Otherwise the password is
            // ignored and the device is reached with no credentials.
            if (!string.IsNullOrEmpty(user))
            {
                credentials = new NetworkCredential(user, password);
            }

            OnvifDevice device = new OnvifDevice(address, 80, credentials);            
            var pathPara = new PathParameters(outputPath, applicationLog, testLog);
            // Passes a fixed span of 20 seconds and false to the tester parameters.
            var testPara = new CompatibilityTesterParameters(device, pathPara, TimeSpan.FromSeconds(20), false);

            // The old output folder is removed before initialization, so the results of earlier
            // runs are not mixed into this one.
            DeleteFilesInDirectory(outputPath);
            var reportInfo = await compatibilityService.InitializeAsync(testPara, token);
            // The report info returned by initialization is the input to the test run, so these
            // two calls must stay in this order.
            await compatibilityService.RunTestsAsync(reportInfo, token);
            TestCompleted?.Invoke(this, EventArgs.Empty);
        }

        private static string GetApplicationDirectory()
        {
            var uriCodeBase = new Uri(Assembly.GetExecutingAssembly().CodeBase);
            var fileInfo = new FileInfo(uriCodeBase.LocalPath);
            return fileInfo.DirectoryName;
        }

        /// <summary>
        /// Tries to remove a folder with all it's sub folders and content.
        /// </summary>
        /// <param name="folderPath">Directory to remove.</param>
        private void DeleteFilesInDirectory(string folderPath)
        {
            // Only the ReadOnly flag on the top directory is cleared. IO and access errors are
            // logged and the test goes on, while other exceptions reach the caller.
            try
            {
                var directoryInfo = new DirectoryInfo(folderPath);
                if (directoryInfo.Exists)
                {
                    directoryInfo.Attributes &= ~FileAttributes.ReadOnly;
                    directoryInfo.Delete(true);
                }
            }
            catch (IOException ex)
            {
                Log.Warn("Old result file could not be deleted. {0}", ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Warn("Old result file could not be deleted. {0}", ex);
            }
        }
    }
}
