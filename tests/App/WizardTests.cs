using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using AcsCompatibilityTestTool.Player.Private;
using AcsCompatibilityTestTool.Wizard;
using Telvonex.Core.Logging;
using Telvonex.DependencyInjection;
using Telvonex.Log4NetLogger;
using Tests.Engine;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The wizard as the app joins it, against the camera stand-in on 127.0.0.1:80 (CttService
    /// fixes port 80): the setup and results pages construct WPF types that Mono lacks, so plain
    /// pages take their places around the executing page.
    /// </summary>
    [Collection("Port80")]
    public class WizardTests : IClassFixture<WizardTests.AppRun>
    {
        private const string Password = "secret";

        private readonly AppRun app;

        public WizardTests(AppRun app)
        {
            this.app = app;
        }

        [Fact]
        public void StartTestRunsTheTestsAndTheirCompletionMovesTheWizardToTheResults()
        {
            // Reading Value runs the shared wizard only on first access; later reads get the same
            // finished instance, so the run happens once per class whatever the test order.
            var wizard = app.Completed.Value;

            // The results page is a plain Page, so being on it means the control navigated forward
            // after the executing page finished.
            Assert.Same(wizard.Results, wizard.ViewModel.CurrentWizardPage);
            // Applied is set only in Page.ApplyWizardDataToPageAsync, so this shows that the state
            // handed to the last page carries the path the run was given.
            Assert.Equal(app.ResultPath, wizard.Results.Applied.TestResultPath);
            Assert.False(wizard.ViewModel.ShowWarningText);
            Assert.True(File.Exists(app.ResultPath));
        }

        [Fact]
        public void ResultParserReadsTheDeviceAndTheResultsOfTheZipTheRunLeft()
        {
            // Forces the shared run before the zip is opened; otherwise the file would not exist
            // if this test ran first.
            Assert.NotNull(app.Completed.Value);
            using (var zip = ZipFile.OpenRead(app.ResultPath))
            {
                // As the results page reads it: the first .xml entry.
                var entry = zip.Entries.First(e => e.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase));
                XDocument xml;
                using (var stream = entry.Open())
                {
                    xml = XDocument.Load(stream);
                }

                // The parser is looked up by name through reflection, so renaming the type, its
                // Parse method or the DeviceInformation and TestResults properties fails here at
                // run time rather than at compile time.
                var parserType = typeof(CttService).Assembly.GetType("AcsCompatibilityTestTool.Wizard.CompatibilityTestResultParser");
                var report = parserType.GetMethod("Parse").Invoke(Activator.CreateInstance(parserType), new object[] { xml });
                var device = (IReadOnlyList<DeviceInformation>)report.GetType().GetProperty("DeviceInformation").GetValue(report);
                var results = (IReadOnlyList<TestResult>)report.GetType().GetProperty("TestResults").GetValue(report);

                Assert.Equal("Stand-in Camera Maker", device.Single(d => d.FieldName == "Manufacturer").Value);
                Assert.Equal("SC-100 Stand-in", device.Single(d => d.FieldName == "Model").Value);
                // Each expected entry is a module name and a test name joined by a slash, matched
                // against the same concatenation below.
                foreach (var test in new[] { "Authentication/Authentication response", "Streaming/H.264", "Streaming/MJPEG", "Streaming/Audio" })
                {
                    Assert.Contains(results, r => r.ModuleName + "/" + r.TestName == test && r.Result == Result.Passed);
                }

                Assert.Contains(results, r => r.ModuleName == "Communicating to Northwind Camera Station" && r.Result == Result.Passed);
                // No result of any module may have failed; results with other outcomes do not
                // break this check.
                Assert.DoesNotContain(results, r => r.Result == Result.Failed);
                // Logging as App.OnStartup activates it puts the run's Test.log into the zip.
                using (var log = new StreamReader(zip.GetEntry("Test.log").Open()))
                {
                    Assert.Contains("Device tests completed", log.ReadToEnd());
                }
            }
        }

        [Fact]
        public void VideoPlayerHandsTheRecordingsOfTheZipToThePlayer()
        {
            Assert.NotNull(app.Completed.Value);
            // The folder sits under the per-class directory, so Dispose removes the extracted
            // files.
            var folder = Path.Combine(app.Directory, "ResultVideoFiles");
            Directory.CreateDirectory(folder);
            var names = new List<string>();
            using (var zip = ZipFile.OpenRead(app.ResultPath))
            {
                // As the results page extracts them for playing.
                foreach (var entry in zip.Entries.Where(e => e.FullName.EndsWith(".asf", StringComparison.OrdinalIgnoreCase)))
                {
                    // entry.Name drops any folder part of the entry path, so the recordings land
                    // flat in one folder; overwrite is allowed.
                    entry.ExtractToFile(Path.Combine(folder, entry.Name), true);
                    names.Add(entry.Name);
                }
            }

            // The player next to the test binaries writes this log; deleting it first ensures the
            // wait below sees only this run's printout.
            var printout = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TelvonexFilePlayer.log");
            File.Delete(printout);
            new TelvonexFileVideoPlayer().PlayOutputFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TelvonexFilePlayer.exe"), folder);

            // Polls every 100 ms for up to 30 s.
            Assert.True(Wait(() => File.Exists(printout), 30), "The player printed nothing.");
            // The file can appear before the player has finished writing it; the short pause lets
            // the rest of the text land before it is read.
            Thread.Sleep(200);
            var text = File.ReadAllText(printout);
            // Three recordings are expected, the same count the engine tests check.
            Assert.Equal(3, names.Count);
            foreach (var name in names)
            {
                // Every file must be reported with a video stream, the audio recording included.
                Assert.Contains(name + ": video ", text);
            }

            Assert.Contains("video H264", text);
            Assert.Contains("audio", text);
            Assert.DoesNotContain("cannot be played", text);
        }

        [Fact]
        public void WrongPasswordLeavesTheCredentialsWarningOnTheExecutingPage()
        {
            // Writes to its own path, so the shared Result.zip is left untouched.
            var wizard = new Wizard(app.Resolver, "wrong", app.ResultPath + ".wrong.zip");
            wizard.Run();

            // The run failed, so the wizard stays on the executing page instead of moving on.
            Assert.Same(wizard.Executing, wizard.ViewModel.CurrentWizardPage);
            // Compared with the app's resource string, so the check holds whatever the wording is.
            Assert.Equal(Text("InvalidAdminCredentialExceptionMessage"), wizard.ViewModel.WarningText);
            Assert.True(wizard.ViewModel.ShowWarningText);
            // Null means the last page never received the wizard data.
            Assert.Null(wizard.Results.Applied);
        }

        [Fact]
        public void OutputPathTheEngineRejectsShowsThePathWarning()
        {
            // The setup page keeps an upper-case .ZIP, which the engine refuses as a FilePathException.
            var wizard = new Wizard(app.Resolver, Password, Path.Combine(app.Directory, "Result.ZIP"));
            wizard.Run();

            Assert.Same(wizard.Executing, wizard.ViewModel.CurrentWizardPage);
            Assert.Equal(Text("UnauthorizedFilePathExceptionMessage"), wizard.ViewModel.WarningText);
            Assert.True(wizard.ViewModel.ShowWarningText);
        }

        [Fact]
        public void BackToStartCancelsTheRunningTest()
        {
            var wizard = new Wizard(app.Resolver, Password, Path.Combine(app.Directory, "Cancelled.zip"));
            // Execute starts the run without waiting for it, unlike Run.
            wizard.ViewModel.StartTestCommand.Execute(null);
            // Past the device checks, in the wait for the network capture.
            Thread.Sleep(4000);
            // Only checks that the run is still executing, not which step it has reached.
            Assert.True(wizard.Executing.IsExecuting);

            // Going back to start is expected to cancel the running test; WaitForEnd then returns
            // once IsExecuting turns false.
            wizard.ViewModel.BackToStartCommand.Execute(null);
            wizard.WaitForEnd();

            // After a cancel the wizard is back on the first page with no warning shown.
            Assert.Same(wizard.Setup, wizard.ViewModel.CurrentWizardPage);
            Assert.False(wizard.ViewModel.ShowWarningText);
            Assert.Null(wizard.Results.Applied);
        }

        private static string Text(string name)
        {
            // Reads the string from the app assembly's resources for the current UI culture.
            return new ResourceManager("AcsCompatibilityTestTool.Properties.Resources", typeof(CttService).Assembly).GetString(name);
        }

        private static bool Wait(Func<bool> condition, int seconds)
        {
            var watch = Stopwatch.StartNew();
            // Checks the condition, then sleeps 100 ms, until it holds or the deadline passes.
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(seconds))
            {
                Thread.Sleep(100);
            }

            // Checks once more after the loop, so a condition that turned true right at the
            // deadline still counts; false only if it is still unmet.
            return condition();
        }

        /// <summary>
        /// The stand-in, logging activated and the container built as App.OnStartup does, and one
        /// run of the wizard whose zip the tests share.
        /// </summary>
        public sealed class AppRun : IDisposable
        {
            private readonly Net.StandIn standIn;

            public AppRun()
            {
                // A random temp folder per class, deleted with everything in it by Dispose.
                Directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                System.IO.Directory.CreateDirectory(Directory);
                ResultPath = Path.Combine(Directory, "Result.zip");
                // The log output folder is fixed under temp and shared across runs; Dispose does
                // not remove it.
                var outputPath = Path.Combine(Path.GetTempPath(), "AcsCttOutput");
                // Loads log4net.config from the test binaries' folder, fills it for the Test log
                // and this folder, and activates it; this logging is what puts Test.log into the
                // run's zip.
                Log4NetConfigurationTemplate.GetConfigurationTemplate("log4net.config", AppDomain.CurrentDomain.BaseDirectory).Resolve("Test", outputPath).Activate();
                Resolver = EngineContainer.Build();
                standIn = new Net.StandIn("127.0.0.1", 80, "admin", Password);
                // Lazy, so the long run happens only when a test first needs it; the default Lazy
                // mode is thread safe, so concurrent first reads still run it once.
                Completed = new Lazy<Wizard>(() =>
                {
                    var wizard = new Wizard(Resolver, Password, ResultPath);
                    wizard.Run();
                    return wizard;
                });
            }

            public string Directory { get; }

            public string ResultPath { get; }

            public IServiceResolver Resolver { get; }

            public Lazy<Wizard> Completed { get; }

            public void Dispose()
            {
                standIn.Dispose();
                // Shuts down the log4net repository of the Log type's assembly, releasing the log
                // files before the folder is deleted.
                log4net.LogManager.ShutdownRepository(typeof(Log).Assembly);
                System.IO.Directory.Delete(Directory, true);
            }
        }

        /// <summary>
        /// The wizard control from the app's provider, over a plain first page, the executing page
        /// from the container and a plain last page, shown (OnLoaded) as MainWindow does.
        /// </summary>
        public sealed class Wizard
        {
            public Wizard(IServiceResolver resolver, string password, string resultPath)
            {
                // Only the executing page comes from the container; the other two are plain pages.
                Executing = resolver.Resolve<ExecutingTestsViewModel>();
                var state = new CttWizardState("127.0.0.1", "admin", password, resultPath);
                // Cast to the concrete view model so the tests can reach its commands and state;
                // the order of the page array is the navigation order.
                ViewModel = (CttWizardControlViewModel)resolver.Resolve<ICttWizardControlViewModelProvider<CttWizardState>>()
                    .Provide(state, new ICttWizardPage[] { Setup, Executing, Results });
                ViewModel.OnLoaded();
            }

            /// <summary>
            /// Property initializers run before the constructor body, so Setup and Results already
            /// exist when the page array is built.
            /// </summary>
            public Page Setup { get; } = new Page();

            public ExecutingTestsViewModel Executing { get; }

            public Page Results { get; } = new Page();

            public CttWizardControlViewModel ViewModel { get; }

            /// <summary>
            /// Starts the test and waits until it has ended.
            /// </summary>
            public void Run()
            {
                ViewModel.StartTestCommand.Execute(null);
                WaitForEnd();
            }

            /// <summary>
            /// Waits until the wizard has reached the last page or the executing page has stopped,
            /// then hides the wizard (OnUnloaded), so that later runs of the shared CttService
            /// leave it alone.
            /// </summary>
            public void WaitForEnd()
            {
                // Either outcome ends the wait: success reaches Results, while failure or cancel
                // leaves Executing with IsExecuting false; the limit is 300 s.
                Assert.True(Wait(() => ViewModel.CurrentWizardPage == Results || !Executing.IsExecuting, 300), "The run did not end.");
                // The wizard copies the page's warning once the page's task has ended.
                Thread.Sleep(500);
                ViewModel.OnUnloaded();
            }
        }

        public sealed class Page : CttWizardPageViewModelBase<CttWizardState>
        {
            public override string Title => "page";

            /// <summary>
            /// Always true, so the plain pages never block navigation.
            /// </summary>
            public override bool CanNavigateToNext => true;

            public CttWizardState Applied { get; private set; }

            public override Task<bool> ApplyWizardDataToPageAsync(CttWizardState inputWizardState)
            {
                // Kept for assertions; it stays null if the wizard never reaches this page.
                Applied = inputWizardState;
                return Task.FromResult(true);
            }

            public override bool AppendToWizardData(CttWizardState outputWizardState)
            {
                // Adds nothing to the state, and returning true lets navigation go on.
                return true;
            }
        }
    }
}
