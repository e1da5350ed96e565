/*
 * Runs the streaming test group against a device: one test per video encoding in EncodingsToTest,
 * plus an audio test. Every test starts as NotApplicable in a shared result dictionary. RunAsync
 * fetches the device's media capabilities and narrows the encodings to those the profile service
 * accepts. It then runs the tests one after another. Each test creates a media profile, streams it
 * through IStreamingService and deletes the profile. It records Passed only when the stream
 * succeeded and the expected media arrived. Encodings the device does not support keep
 * NotApplicable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AcsCtt.Core.Tests.Private.Streaming.MediaProfile;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;
using Telvonex.Onvif;
using Server.Common;
using Server.Streaming.MediaStreamingClient;
using VideoEncoding = Server.Streaming.MediaStreamingClient.VideoEncoding;

namespace AcsCtt.Core.Tests.Private.Streaming
{
    internal class StreamingTestModule : ITestModule
    {
        /// <summary>
        /// Result key of the audio test. IsMediaReceived also matches this key to pick the audio
        /// flag.
        /// </summary>
        internal const string AudioTest = "Audio";
        private const string StreamingTestGroup = "Streaming";

        /// <summary>
        /// Each entry becomes a result key through ToString, giving the enum name, such as H264.
        /// IsMediaReceived needs a case for every entry here.
        /// </summary>
        private static readonly IReadOnlyList<VideoEncoding> EncodingsToTest = new List<VideoEncoding>
        {
            VideoEncoding.H264,
            VideoEncoding.Mjpeg,
        };

        private readonly IMediaProfileService mediaProfileService;
        private readonly IOnvifDeviceMediaCapabilitiesService mediaCapabilitiesService;
        private readonly IStreamingService streamingService;

        public StreamingTestModule(
            IMediaProfileService mediaProfileService,
            IOnvifDeviceMediaCapabilitiesService mediaCapabilitiesService,
            IStreamingService streamingService)
        {
            this.mediaProfileService = mediaProfileService;
            this.mediaCapabilitiesService = mediaCapabilitiesService;
            this.streamingService = streamingService;
        }

        public async Task<TestModuleResult> RunAsync(DeviceTester.TestParameters parameters, CancellationToken ct)
        {
            var tests = GetTestsToRun();
            // testResult holds a reference to the same dictionary, so results written into tests
            // by later steps appear in the returned object.
            var testResult = new TestModuleResult(StreamingTestGroup, tests);

            MediaCapabilities capabilities;
            try
            {
                capabilities = await mediaCapabilitiesService.GetCapabilitiesAsync(parameters.Device, forceRefresh: false, cancellationToken: ct);
            }
            catch (ServerException e)
            {
                Log.Warn("Failed to retrieve capabilities for streaming tests. {0}", e);
                // Every test, the audio test included, becomes Failed, so none stays NotApplicable
                // when capabilities are unknown.
                MarkAllTestsAsFailed(tests);
                return testResult;
            }

            // Keeps EncodingsToTest order. An empty list means no video test runs and the audio
            // test is skipped too.
            var encodingsToTest = GetSupportedEncodings(capabilities);

            Log.Info("Supported encodings: {0}", string.Join(", ", encodingsToTest));

            await RunEncodingTestsAsync(parameters, capabilities, encodingsToTest, tests, ct);

            return testResult;
        }

        private static void MarkAllTestsAsFailed(IDictionary<string, Result> tests)
        {
            // ToArray snapshots the keys so the loop does not enumerate the key collection while
            // values are being written.
            foreach (var key in tests.Keys.ToArray())
            {
                tests[key] = Result.Failed;
            }
        }

        private static Dictionary<string, Result> GetTestsToRun()
        {
            // With H264 and Mjpeg this yields the keys H264, Mjpeg and Audio, all NotApplicable.
            var tests = EncodingsToTest.ToDictionary(videoEncoding => videoEncoding.ToString(), videoEncoding => Result.NotApplicable);
            tests[AudioTest] = Result.NotApplicable;

            return tests;
        }

        private async Task RunEncodingTestsAsync(
            DeviceTester.TestParameters parameters,
            MediaCapabilities capabilities,
            IReadOnlyList<VideoEncoding> encodingsToTest,
            IDictionary<string, Result> tests,
            CancellationToken ct)
        {
            // Video result keys are the encoding names, matching the keys created in
            // GetTestsToRun.
            var testConfiguration = encodingsToTest.Select(videoEncoding => new TestConfiguration(videoEncoding.ToString(), videoEncoding, includeAudio: false)).ToList();
            // The audio test reuses the first supported encoding; without one it keeps
            // NotApplicable.
            if (capabilities.Audio.HasMicrophone && encodingsToTest.Any())
            {
                // If H264 and Mjpeg are both supported, the audio test streams H264 with audio
                // under the Audio key.
                testConfiguration.Add(new TestConfiguration(AudioTest, encodingsToTest.First(), includeAudio: true));
            }

            // Tests run one at a time in the order built above, each awaited before the next
            // starts.
            foreach (var testSetUp in testConfiguration)
            {
                await RunEncodingTestAsync(testSetUp, parameters, capabilities, tests, ct);
            }
        }

        private async Task RunEncodingTestAsync(
            TestConfiguration testSetUp,
            DeviceTester.TestParameters parameters,
            MediaCapabilities capabilities,
            IDictionary<string, Result> testSteps,
            CancellationToken ct)
        {
            var videoEncoding = testSetUp.VideoEncoding;
            var audioText = testSetUp.IncludeAudio ? "and audio" : string.Empty;
            // Runs the test inside a logging context and passes the lambda's result back out.
            var streamingResult = await Log.Context(async () =>
            {
                Log.Debug($"Running test with {videoEncoding} {audioText}");
                var result = await RunEncodingTestAsync(parameters, videoEncoding, testSetUp.IncludeAudio, capabilities, ct);
                Log.Debug($"Finished test with {videoEncoding} {audioText}");

                return result;
            });

            // Overwrites the NotApplicable entry under this configuration's key.
            SetTestResult(testSetUp.ResultKey, testSteps, streamingResult);
        }

        private async Task<Private.StreamingResult> RunEncodingTestAsync(
            DeviceTester.TestParameters parameters,
            VideoEncoding videoEncoding,
            bool includeAudio,
            MediaCapabilities capabilities,
            CancellationToken ct)
        {
            try
            {
                // Creation, streaming and deletion run in this order. An OnvifException or
                // VideoProfileException from any of them becomes an all-false result, and other
                // exceptions propagate.
                var mediaProfileInfo = await mediaProfileService.CreateMediaProfileAsync(parameters.Device, videoEncoding, includeAudio, capabilities, ct);
                var result = await streamingService.RunStreamAsync(parameters, mediaProfileInfo, ct);
                await mediaProfileService.DeleteMediaProfileAsync(parameters.Device, mediaProfileInfo.ProfileId, ct);

                return result;
            }
            catch (OnvifException e)
            {
                return GetErrorResult(videoEncoding, includeAudio, e);
            }
            catch (VideoProfileException e)
            {
                return GetErrorResult(videoEncoding, includeAudio, e);
            }
        }

        /// <summary>
        /// Logs only the exception message. It returns a result with every flag false, so
        /// SetTestResult records Failed.
        /// </summary>
        private static Private.StreamingResult GetErrorResult(VideoEncoding videoEncoding, bool includeAudio, Exception e)
        {
            var includeAudioText = includeAudio ? " with audio" : string.Empty;
            Log.Warn("{0} test{1} failed: {2}", videoEncoding, includeAudioText, e.Message);

            return new Private.StreamingResult(successful: false, videoReceived: false, audioReceived: false);
        }

        private IReadOnlyList<VideoEncoding> GetSupportedEncodings(MediaCapabilities capabilities)
        {
            // Asks the profile service about each encoding in turn and keeps EncodingsToTest
            // order.
            return EncodingsToTest
                .Where(encoding => mediaProfileService.IsEncodingSupported(encoding, capabilities))
                .ToList();
        }

        private static void SetTestResult(string resultKey, IDictionary<string, Result> tests, Private.StreamingResult streamingResult)
        {
            // Passed needs both a successful run and the media type the key asks for. A successful
            // H264 run with no video frames records Failed.
            tests[resultKey] = streamingResult.Successful && IsMediaReceived(resultKey, streamingResult) ? Result.Passed : Result.Failed;
        }

        private static bool IsMediaReceived(string resultKey, Private.StreamingResult streamingResult)
        {
            // Video keys depend on nameof matching the enum's ToString, which holds for enum
            // members. An unknown key throws the exception built by Asserter.FailException.
            switch (resultKey)
            {
                case AudioTest:
                    return streamingResult.AudioReceived;
                case nameof(VideoEncoding.H264):
                case nameof(VideoEncoding.Mjpeg):
                case nameof(VideoEncoding.Mpeg4):
                    return streamingResult.VideoReceived;
                default:
                    throw Asserter.FailException($"Invalid result key: {resultKey}");
            }
        }

        /// <summary>
        /// Pairs a result key with the encoding to stream and whether to request audio. The audio
        /// test shares an encoding with a video test but writes to its own key.
        /// </summary>
        private class TestConfiguration
        {
            public TestConfiguration(string resultKey, VideoEncoding videoEncoding, bool includeAudio)
            {
                ResultKey = resultKey;
                VideoEncoding = videoEncoding;
                IncludeAudio = includeAudio;
            }

            public string ResultKey { get; }

            public VideoEncoding VideoEncoding { get; }

            public bool IncludeAudio { get; }
        }
    }
}
