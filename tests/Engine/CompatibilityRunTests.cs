using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using AcsCtt.Core.DeviceTester;
using AcsCtt.Core.Location;
using Telvonex.Onvif;
using Telvonex.Onvif.Devices;
using Xunit;

namespace Tests.Engine
{
    /// <summary>
    /// The compatibility run as CttService starts it (port 80, 20 s per stream test), on the
    /// engine resolved from the container. The tests bind port 80 and capture on lo, so they run
    /// as root, one at a time.
    /// </summary>
    [Collection("Port80")]
    public class CompatibilityRunTests
    {
        [Fact]
        public async Task RunLeavesZipWithReportDeviceReportCaptureAndOneRecordingPerStreamTest()
        {
            using (new Net.StandIn("127.0.0.1", 80, "admin", "secret"))
            {
                var resolver = EngineContainer.Build();
                var device = new OnvifDevice("127.0.0.1", 80, new NetworkCredential("admin", "secret"));
                var expected = await resolver.Resolve<IOnvifDeviceService>().GetDeviceInformationAsync(device, CancellationToken.None);
                var tester = resolver.Resolve<ICompatibilityTesterService>();
                var outputDirectory = NewDirectory();
                try
                {
                    var zipPath = Path.Combine(outputDirectory, "result.zip");
                    // InitializeAsync must come first; the report information it returns is what
                    // RunTestsAsync is given.
                    var reportInformation = await tester.InitializeAsync(Parameters(device, zipPath), CancellationToken.None);
                    await tester.RunTestsAsync(reportInformation, CancellationToken.None);

                    // The per-run working folder, named by the run's generated id under the log
                    // directory, must be gone once the run ends.
                    Assert.False(Directory.Exists(Path.Combine(tester.GetLogDirectoryPath(), reportInformation.ToolGeneratedId.ToString())));
                    AssertZipHoldsTheRun(zipPath, expected);
                }
                finally
                {
                    Directory.Delete(outputDirectory, true);
                }
            }
        }

        [Fact]
        public async Task WrongPasswordEndsInInvalidAdminCredentials()
        {
            // Each case uses its own loopback address.
            using (new Net.StandIn("127.0.0.2", 80, "admin", "secret"))
            {
                await AssertInitializeFailsAndCleansUpAsync<InvalidAdminCredentialsException>("127.0.0.2", "wrong", "result.zip");
            }
        }

        [Fact]
        public async Task DeviceWithoutProfileSScopeEndsInNotProfileSCompliant()
        {
            using (new Net.StandIn("127.0.0.3", 80, "admin", "secret", "--no-profile-s"))
            {
                await AssertInitializeFailsAndCleansUpAsync<NotProfileSCompliantException>("127.0.0.3", "secret", "result.zip");
            }
        }

        [Fact]
        public async Task DeviceThatNeverAnswersEndsInDeviceUnreachable()
        {
            using (new SilentDevice("127.0.0.4"))
            {
                await AssertInitializeFailsAndCleansUpAsync<DeviceUnreachableException>("127.0.0.4", "secret", "result.zip");
            }
        }

        [Fact]
        public async Task DeviceWithMicrophoneButNoTestedEncodingLeavesTheStreamingTestsNotApplicable()
        {
            // With this flag the three streaming results are expected to be NotApplicable rather
            // than failed.
            using (new Net.StandIn("127.0.0.6", 80, "admin", "secret", "--mpeg4-only"))
            {
                var tester = EngineContainer.Build().Resolve<ICompatibilityTesterService>();
                var device = new OnvifDevice("127.0.0.6", 80, new NetworkCredential("admin", "secret"));
                var outputDirectory = NewDirectory();
                try
                {
                    var zipPath = Path.Combine(outputDirectory, "result.zip");
                    await tester.RunTestsAsync(await tester.InitializeAsync(Parameters(device, zipPath), CancellationToken.None), CancellationToken.None);

                    using (var zip = ZipFile.OpenRead(zipPath))
                    using (var stream = zip.GetEntry("CompatibilityReport.xml").Open())
                    {
                        var streaming = XDocument.Load(stream).Root.Element("TestResults").Element("Streaming");
                        // The element names H264, Mjpeg and Audio are the children of the report's
                        // Streaming element.
                        Assert.All(new[] { "H264", "Mjpeg", "Audio" }, test => Assert.Equal("NotApplicable", (string)streaming.Element(test)));
                    }
                }
                finally
                {
                    Directory.Delete(outputDirectory, true);
                }
            }
        }

        [Fact]
        public async Task CaptureCancelledWhileItStartsLeavesNoTsharkRunning()
        {
            var loggerType = typeof(ICompatibilityTesterService).Assembly.GetType("AcsCtt.Core.Logging.Private.TsharkNetworkLoggerService");
            var outputDirectory = NewDirectory();
            var capturePath = Path.Combine(outputDirectory, "capture.pcap");
            // Only the output directory and capture path are set; the other location parts are
            // null.
            var locations = new Locations(null, null, null, outputDirectory, capturePath, null, null);
            try
            {
                using (var cts = new CancellationTokenSource())
                {
                    // The logger type is internal, so it is created and called through reflection;
                    // the returned Task is the capture.
                    var capture = (Task)loggerType.GetMethod("LogNetworkPacketsAsync").Invoke(
                        Activator.CreateInstance(loggerType), new object[] { new OnvifDevice("127.0.0.7", 80, new NetworkCredential("admin", "secret")), locations, cts.Token });
                    // Cancelled while the logger is still finding tshark and listing its interfaces.
                    Thread.Sleep(50);
                    cts.Cancel();
                    // ThrowsAnyAsync also accepts subclasses such as TaskCanceledException.
                    await Assert.ThrowsAnyAsync<OperationCanceledException>(() => capture);
                }

                // Waits 3 s before scanning, so that a process started late would already show up.
                Thread.Sleep(3000);
                // Finds processes whose /proc command line holds the capture path, which works
                // only on Linux; a read failing with IOException counts as empty text.
                var running = System.Diagnostics.Process.GetProcesses().Where(process => ReadOrEmpty("/proc/" + process.Id + "/cmdline").Contains(capturePath)).ToList();
                // Kills any that were found before asserting, so a failing run leaves none behind.
                running.ForEach(process => process.Kill());
                Assert.Empty(running);
            }
            finally
            {
                Directory.Delete(outputDirectory, true);
            }
        }

        [Fact]
        public async Task OutputPathWithOtherExtensionThanZipEndsInFilePathException()
        {
            await AssertInitializeFailsAndCleansUpAsync<FilePathException>("127.0.0.5", "secret", "result.txt");
        }

        private static void AssertZipHoldsTheRun(string zipPath, DeviceInformation expected)
        {
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                XElement report;
                using (var stream = zip.GetEntry("CompatibilityReport.xml").Open())
                {
                    report = XDocument.Load(stream).Root;
                }

                var deviceInformation = report.Element("DeviceInformation");
                Assert.Equal(expected.Manufacturer, (string)deviceInformation.Element("Manufacturer"));
                Assert.Equal(expected.Model, (string)deviceInformation.Element("Model"));
                Assert.Equal(expected.SerialNumber, (string)deviceInformation.Element("SerialNumber"));
                var results = report.Element("TestResults");
                foreach (var test in new[] { "Authentication/AuthenticationResponse", "DeviceInformation/MacAddress", "DeviceInformation/NetworkSetting", "Streaming/H264", "Streaming/Mjpeg", "Streaming/Audio" })
                {
                    var names = test.Split('/');
                    // A missing test element casts to null and fails with this message; a missing
                    // module element throws instead.
                    Assert.True("Passed" == (string)results.Element(names[0]).Element(names[1]), test + " did not pass");
                }

                using (var reader = new StreamReader(zip.GetEntry("DeviceReport.txt").Open()))
                {
                    Assert.Contains(expected.Manufacturer, reader.ReadToEnd());
                }

                // Over 1000 bytes shows the capture holds packets and not just a file header.
                Assert.True(zip.GetEntry("DeviceNetworkTraffic.pcap").Length > 1000, "The capture holds no traffic.");
                var recordings = zip.Entries.Where(entry => entry.Name.StartsWith("TestRecording_", StringComparison.Ordinal)).ToList();
                Assert.Equal(3, recordings.Count);
                // The H.264 and MJPEG recordings are told apart by prefix and end in fps.asf; the
                // audio recording ends in fps_audio.asf.
                Assert.Single(recordings, entry => entry.Name.StartsWith("TestRecording_H264_", StringComparison.Ordinal) && entry.Name.EndsWith("fps.asf", StringComparison.Ordinal));
                Assert.Single(recordings, entry => entry.Name.StartsWith("TestRecording_Mjpeg_", StringComparison.Ordinal) && entry.Name.EndsWith("fps.asf", StringComparison.Ordinal));
                Assert.Single(recordings, entry => entry.Name.EndsWith("fps_audio.asf", StringComparison.Ordinal));
                Assert.All(recordings, entry => Assert.True(entry.Length > 1000, entry.Name + " holds no frames."));
            }
        }

        /// <summary>
        /// The run stops in InitializeAsync and leaves no working folder behind.
        /// </summary>
        private static async Task AssertInitializeFailsAndCleansUpAsync<TException>(string address, string password, string outputFileName)
            where TException : Exception
        {
            var tester = EngineContainer.Build().Resolve<ICompatibilityTesterService>();
            // Snapshot of the existing folders, so folders left by earlier runs are tolerated and
            // only a new one fails the check.
            var workingFolders = Directory.GetDirectories(tester.GetLogDirectoryPath());
            var device = new OnvifDevice(address, 80, new NetworkCredential("admin", password));
            var outputDirectory = NewDirectory();
            try
            {
                await Assert.ThrowsAsync<TException>(() => tester.InitializeAsync(Parameters(device, Path.Combine(outputDirectory, outputFileName)), CancellationToken.None));

                // Compares element by element in order, so any added or removed folder fails.
                Assert.Equal(workingFolders, Directory.GetDirectories(tester.GetLogDirectoryPath()));
            }
            finally
            {
                Directory.Delete(outputDirectory, true);
            }
        }

        private static CompatibilityTesterParameters Parameters(OnvifDevice device, string outputPath)
        {
            // Application.log and Test.log are placed beside the output zip.
            var logDirectory = Path.GetDirectoryName(outputPath);
            var pathParameters = new PathParameters(outputPath, Path.Combine(logDirectory, "Application.log"), Path.Combine(logDirectory, "Test.log"));
            // The 20 s span is given per stream test.
            return new CompatibilityTesterParameters(device, pathParameters, TimeSpan.FromSeconds(20), false);
        }

        private static string ReadOrEmpty(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (IOException)
            {
                // An unreadable file yields empty text, so the caller's Contains check is simply
                // false.
                return string.Empty;
            }
        }

        private static string NewDirectory()
        {
            // Prefix plus a random name, giving each test its own folder.
            var directory = Path.Combine(Path.GetTempPath(), "engine-" + Path.GetRandomFileName());
            Directory.CreateDirectory(directory);
            return directory;
        }
    }
}
