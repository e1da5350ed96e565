/*
 * Checks a device and the user's output path, then runs the device's compatibility tests under a
 * network capture and passes the results to every registered output. InitializeAsync validates the
 * output path, builds the run's locations and test parameters, and checks reachability, Profile S
 * compliance and admin credentials in that order. It records the report information only when all
 * of these succeed. RunTestsAsync must then receive report information with the same
 * ToolGeneratedId, and it reuses the locations and test parameters that InitializeAsync stored in
 * fields. Both methods package the test instance directory and then delete it: RunTestsAsync on
 * any outcome once its checks pass, InitializeAsync on the three verification failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AcsCtt.Core.InformationCollection;
using AcsCtt.Core.Location;
using AcsCtt.Core.Logging;
using AcsCtt.Core.Output;
using AcsCtt.Core.Packaging;
using AcsCtt.Core.Tests;
using Telvonex.Core.Logging;
using Telvonex.Net.ProfileS;
using CA.Core.Text;

namespace AcsCtt.Core.DeviceTester.Private
{
    internal class CompatibilityTesterService : ICompatibilityTesterService
    {
        /// <summary>
        /// Wait before the capture is cancelled, spent once per run in CancelNetworkLoggingAsync.
        /// </summary>
        private static readonly TimeSpan NetworkCancellationDelay = TimeSpan.FromMilliseconds(100);
        private readonly IFileAccessService fileAccessService;
        private readonly IDeviceInformationService deviceInformationService;
        private readonly INetworkLoggerService networkLoggerService;
        private readonly IOutputPackagerService outputPackagerService;
        private readonly ITestModuleRunnerService testModuleRunnerService;
        private readonly IReadOnlyList<IOutput> outputs;
        private readonly IDeviceReportService deviceReportService;
        private readonly IReportInformationService reportInformationService;
        private readonly IProfileSComplianceService profileSComplianceService;
        private readonly ICredentialsService credentialsService;
        private readonly IConnectivityService connectivityService;
        
        /// <summary>
        /// Set by InitializeAsync and kept across calls; ProcessOutputAsync and CleanUpFiles read
        /// it, and while it is null cleanup does nothing.
        /// </summary>
        private Locations locations;
        private TestParameters testParameters;

        /// <summary>
        /// Null until verification succeeds; RequireTestIsInitialized treats it as the flag that a
        /// run may start, and RunTestsAsync passes this value, not its argument, on to the outputs.
        /// </summary>
        private ReportInformation initializedReportInformation;

        public CompatibilityTesterService(IFileAccessService fileAccessService, 
                                          IDeviceInformationService deviceInformationService, 
                                          INetworkLoggerService networkLoggerService,
                                          IOutputPackagerService outputPackagerService,
                                          ITestModuleRunnerService testModuleRunnerService,
                                          IEnumerable<IOutput> outputs,
                                          IDeviceReportService deviceReportService,
                                          IReportInformationService reportInformationService,
                                          IProfileSComplianceService profileSComplianceService,
                                          ICredentialsService credentialsService,
                                          IConnectivityService connectivityService)
        {
            this.fileAccessService = fileAccessService;
            this.deviceInformationService = deviceInformationService;
            this.networkLoggerService = networkLoggerService;
            this.outputPackagerService = outputPackagerService;
            this.testModuleRunnerService = testModuleRunnerService;
            // Copied into a list once, so the injected sequence is enumerated a single time;
            // ProcessOutputAsync runs the outputs in this order.
            this.outputs = outputs.ToList();
            this.deviceReportService = deviceReportService;
            this.reportInformationService = reportInformationService;
            this.profileSComplianceService = profileSComplianceService;
            this.credentialsService = credentialsService;
            this.connectivityService = connectivityService;
        }

        /// <summary>
        /// Returns the shared output folder under the system temp directory and creates it if
        /// needed; GetLocations calls this too, so every initialization makes sure the folder
        /// exists.
        /// </summary>
        public string GetLogDirectoryPath()
        {
            var path = Path.Combine(Path.GetTempPath(), LocationConstants.OutputFolder);
            CreateDirectoryIfNotExisting(path);
            return path;
        }

        public async Task<ReportInformation> InitializeAsync(CompatibilityTesterParameters parameters, CancellationToken ct)
        {
            // Cleared first so that a failed initialization stops RunTestsAsync from starting,
            // even after an earlier success.
            initializedReportInformation = null;

            await Log.Context(async () =>
            {
                try
                {
                    var reportInformation = reportInformationService.GetReportInformation();
                    // The path is validated before GetLocations creates any directory, so a bad
                    // output path fails before any folder is made.
                    ThrowIfUserSpecifiedPathIsInvalid(parameters.PathParameters);
                    locations = GetLocations(parameters, reportInformation);
                    CreateDirectoryIfNotExisting(locations.TestInstanceDirectory);
                    testParameters = new TestParameters(parameters.Device, locations, parameters.MaxTimeToStream, parameters.RestrictiveMode);
                    // Throws on the first failed check, and initializedReportInformation then
                    // stays null.
                    await VerifyDeviceAsync(testParameters, ct);
                    initializedReportInformation = reportInformation;
                }
                catch (NotProfileSCompliantException notProfileSCompliantException)
                {
                    // Each verification failure is logged, the partial run is packaged and its
                    // directory removed, and the exception is rethrown unchanged; other exception
                    // types reach the caller without this cleanup.
                    Log.Warn(notProfileSCompliantException.Message);
                    Log.Debug(notProfileSCompliantException);
                    await CleanUpFiles();
                    throw;
                }
                catch (DeviceUnreachableException deviceUnreachableException)
                {
                    Log.Warn(deviceUnreachableException.Message);
                    Log.Debug(deviceUnreachableException);
                    await CleanUpFiles();
                    throw;
                }
                catch (InvalidAdminCredentialsException invalidAdminCredentialsException)
                {
                    Log.Warn(invalidAdminCredentialsException.Message);
                    Log.Debug(invalidAdminCredentialsException);
                    await CleanUpFiles();
                    throw;
                }
            });

            // Non-null only when verification succeeded, because every handled failure above is
            // rethrown.
            return initializedReportInformation;
        }

        public async Task RunTestsAsync(ReportInformation reportInformation, CancellationToken ct)
        {
            // Runs before the logging context and the try block, so a call without a matching
            // initialization throws and triggers no cleanup.
            RequireTestIsInitialized(reportInformation);
            
            Log.Info(reportInformation);

            await Log.Context(async () =>
            {
                try
                {
                    // Uses the stored initializedReportInformation; the argument only had to match
                    // it by ToolGeneratedId.
                    await RunTestsWithNetworkCaptureAsync(testParameters, initializedReportInformation, ct);
                }
                catch (Exception e)
                {
                    // Every failure is logged as fatal and rethrown, and the finally block still
                    // packages and removes the run directory.
                    Log.Fatal(e);
                    throw;
                }
                finally
                {
                    await CleanUpFiles();
                }
            });
        }

        /// <summary>
        /// InitializeAsync must have succeeded, and the caller must pass report information for
        /// that same run. Example: if initialization produced ToolGeneratedId A, passing report
        /// information with id B fails the second contract check.
        /// </summary>
        private void RequireTestIsInitialized(ReportInformation reportInformation)
        {
            if (initializedReportInformation == null)
            {
                throw new InvalidOperationException("The test has not been initialized.");
            }

            Telvonex.Core.Contracts.Parameter.RequiresNotNull(reportInformation);
            Telvonex.Core.Contracts.Parameter.Requires(reportInformation.ToolGeneratedId == initializedReportInformation.ToolGeneratedId);
        }

        /// <summary>
        /// A missing directory is skipped. I/O or permission errors during the recursive delete are
        /// logged at Info level and swallowed, so cleanup goes on.
        /// </summary>
        private static void TryRemoveTestInstanceDirectory(Locations locations)
        {
            if (!Directory.Exists(locations.TestInstanceDirectory))
            {
                return;
            }

            try
            {
                Directory.Delete(locations.TestInstanceDirectory, recursive: true);
            }
            catch (IOException e)
            {
                Log.Info("Could not remove directory {0}, e {1}", locations.TestInstanceDirectory, e);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Info("Could not remove directory {0}, e {1}", locations.TestInstanceDirectory, e);
            }
        }

        /// <summary>
        /// Order matters: an unreachable device is reported before compliance is queried, and
        /// compliance before credentials. The first failure throws and ends verification.
        /// </summary>
        private async Task VerifyDeviceAsync(TestParameters parameters, CancellationToken ct)
        {
            await VerifyDeviceConnectivityAsync(parameters, ct);
            await VerifyProfileSComplianceAsync(parameters, ct);
            await VerifyAdminCredentialsAsync(parameters, ct);
        }
        
        private async Task VerifyDeviceConnectivityAsync(TestParameters parameters, CancellationToken ct)
        {
            var isReachable = await this.connectivityService.IsDeviceReachable(parameters.Device, ct);
            
            if (!isReachable)
            {
                throw new DeviceUnreachableException();
            }
        }

        private async Task VerifyProfileSComplianceAsync(TestParameters parameters, CancellationToken ct)
        {
            bool isProfileSCompliant;
            
            // An authorization refusal during the compliance query is reported as bad credentials.
            // Any other ONVIF error is reported as non-compliance, the same as a false answer.
            try
            {
                isProfileSCompliant = await this.profileSComplianceService.IsProfileSCompliantAsync(parameters.Device, ct);
            }
            catch (Telvonex.Onvif.UnauthorizedException)
            {
                throw new InvalidAdminCredentialsException();
            }
            catch (Telvonex.Onvif.OnvifException onvifException)
            {
                Log.Debug(onvifException);
                throw new NotProfileSCompliantException();
            }

            if (!isProfileSCompliant)
            {
                throw new NotProfileSCompliantException();
            }
        }

        private async Task VerifyAdminCredentialsAsync(TestParameters parameters, CancellationToken ct)
        {
            bool isAdmin;
            // An ONVIF error and a false answer both mean the credentials are rejected.
            try
            {
                isAdmin = await this.credentialsService.IsAdminCredentialsAsync(parameters.Device, ct);
            }
            catch (Telvonex.Onvif.OnvifException onvifException)
            {
                Log.Debug(onvifException);
                throw new InvalidAdminCredentialsException();
            }
            
            if (!isAdmin)
            {
                throw new InvalidAdminCredentialsException();
            }
        }
        
        /// <summary>
        /// Starts the capture and waits for it to come up, then records the device report and
        /// information, runs the tests and writes the outputs. The capture is stopped at the end
        /// whatever happened.
        /// </summary>
        private async Task RunTestsWithNetworkCaptureAsync(TestParameters parameters, ReportInformation reportInformation, CancellationToken ct)
        {
            // The capture gets its own token source instead of ct, so only
            // CancelNetworkLoggingAsync stops it, after the short delay for the last frames.
            using (var networkLoggingCancellationTokenSource = new CancellationTokenSource())
            {
                // Stays null if starting the capture threw, and then the finally block has nothing
                // to stop.
                Task networkLoggingTask = null;
                try
                {
                    networkLoggingTask = networkLoggerService.LogNetworkPacketsAsync(parameters.Device, parameters.Locations, networkLoggingCancellationTokenSource.Token);

                    // The network capture(logging) task will not start directly, so wait a while before running the actual tests.
                    await Task.Delay(TimeSpan.FromSeconds(8), ct);

                    // Get the device report *before* running the tests. Thus, any post-test action like a reboot or factory defaulting
                    // will not mess up this image.
                    await deviceReportService.GenerateAsync(parameters.Device, parameters.Locations.DeviceReportFilePath, ct);
                    
                    // Get the device information *before* running the tests. Thus, any post-test action like a reboot or factory defaulting
                    // will not mess up this image.
                    var deviceInformation = await deviceInformationService.GetAsync(parameters.Device, ct);

                    var testResults = await RunDeviceTestsAsync(parameters, ct);

                    Log.Info($"Processing report for: {parameters.Device}");
                    Log.Info(reportInformation);
                    // The outputs get the report information, the device information collected
                    // before the tests, and the module results.
                    await ProcessOutputAsync(reportInformation, deviceInformation, testResults, ct);
                }
                finally
                {
                    // No need to wait for the network logging to finish if the process of everything else fails.
                    if(networkLoggingTask != null) await CancelNetworkLoggingAsync(networkLoggingCancellationTokenSource, networkLoggingTask);
                }
            }
        }

        private async Task<IReadOnlyList<TestModuleResult>> RunDeviceTestsAsync(TestParameters parameters, CancellationToken ct)
        {
            Log.Info("Device tests started");
            var testResults = await testModuleRunnerService.RunTestsAsync(parameters, ct);
            Log.Info("Device tests completed");
            return testResults;
        }

        /// <summary>
        /// Awaits each output before starting the next, each inside its own logging context; all of
        /// them read the locations field set by InitializeAsync.
        /// </summary>
        private async Task ProcessOutputAsync(ReportInformation reportInformation, DeviceInformation deviceInformation, IReadOnlyList<TestModuleResult> testResults, CancellationToken ct)
        {
            foreach (var output in this.outputs)
            {
                await Log.Context(
                    () => output.ExecuteAsync(locations, reportInformation, deviceInformation, testResults, ct));
            }
        }

        /// <summary>
        /// Cancels after the delay, then awaits the capture task so it has ended before the caller
        /// continues. The expected cancellation is only logged; any other error from the capture
        /// propagates.
        /// </summary>
        private static async Task CancelNetworkLoggingAsync(CancellationTokenSource networkLoggingCancellationTokenSource, Task networkLoggingTask)
        {
            // Add a small delay so that last frames can be captured before the network
            // capture(logging) is stopped.
            await Task.Delay(NetworkCancellationDelay);

            networkLoggingCancellationTokenSource.Cancel();
            try
            {
                await networkLoggingTask;
            }
            catch (OperationCanceledException)
            {
                // Ignore. This may very well be activated since we cancel network logging here!
                Log.Info("Network logging was cancelled");
            }
        }

        /// <summary>
        /// A null output path means none was given, so no check runs. Otherwise characters,
        /// extension and write access are checked in that order, and each check throws on failure.
        /// </summary>
        private void ThrowIfUserSpecifiedPathIsInvalid(PathParameters pathParameters)
        {
            var outputFile = pathParameters.OutputResultFilePath;
            if (outputFile != null)
            {
                ThrowIfInvalidCharacters(outputFile);
                ThrowIfWrongFileExtension(outputFile);
                ThrowIfOutputHasNoWriteAccess(outputFile);
            }
        }

        /// <summary>
        /// Both Path calls are made only to provoke an ArgumentException for a malformed path,
        /// which is rethrown as a FilePathException with the same message.
        /// </summary>
        private static void ThrowIfInvalidCharacters(string path)
        {
            try
            {
                Path.GetExtension(path); // use this method because it only throws exceptions for invalid characters
                Path.GetDirectoryName(path);
            }
            catch (ArgumentException e)
            {
                throw new FilePathException(e.Message);
            }
        }

        /// <summary>
        /// A path with no file name or no extension is accepted as a directory. Otherwise the
        /// extension must be exactly .zip, compared case-sensitively. Example: out\report.zip and
        /// out\reports pass, while out\report.ZIP and out\report.txt throw.
        /// </summary>
        private static void ThrowIfWrongFileExtension(string path)
        {
            var outputFileExtension = Path.GetExtension(path);

            if (string.IsNullOrEmpty(Path.GetFileName(path)) || string.IsNullOrEmpty(outputFileExtension))
            {
                return;
            }

            if (!outputFileExtension.Equals(".zip"))
            {
                throw new FilePathException(Txt.I($"The extension '{outputFileExtension}' is not allowed for the output file"));
            }
        }

        /// <summary>
        /// Picks the directory to check for write access: a path without an extension is used as it
        /// is, otherwise its parent is used. Example: C:\out\run.zip checks C:\out, and C:\out\runs
        /// checks C:\out\runs.
        /// </summary>
        private void ThrowIfOutputHasNoWriteAccess(string path)
        {
            string directoryPath;

            if (string.IsNullOrEmpty(Path.GetExtension(path)))
            {
                directoryPath = path;
            }
            else
            {
                directoryPath = Path.GetDirectoryName(path);
            }

            if (!fileAccessService.HasWriteAccess(directoryPath))
            {
                throw new UnauthorizedFilePathException(Txt.I($"Output directory '{directoryPath}' has no write access"));
            }
        }

        /// <summary>
        /// Builds the run's locations under the shared log folder, keyed by the report's
        /// ToolGeneratedId, and creates that folder as a side effect.
        /// </summary>
        private Locations GetLocations(CompatibilityTesterParameters parameters, ReportInformation reportInformation)
        {
            var logPath = GetLogDirectoryPath();
            return LocationsBuilder.Build(parameters, logPath, reportInformation.ToolGeneratedId);
        }
        
        private static void CreateDirectoryIfNotExisting(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Packaging is awaited before the test instance directory is deleted. Does nothing while
        /// locations has never been set.
        /// </summary>
        private async Task CleanUpFiles()
        {
            if (locations != null)
            {
                await outputPackagerService.PackageAsync(locations);
                TryRemoveTestInstanceDirectory(locations);
            }
        }
    }
}
