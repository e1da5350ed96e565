/*
 * Streams one media profile from a device, writes it to a file and reports whether the run ended
 * without a server or media error and whether video and audio frames arrived. RunStreamAsync
 * builds the consumer end of a filter chain: a frame counter, then a content verifier, then an ASF
 * file writer. CreateFilterThreadAsync puts a sync-point filter, a frame discarder and an
 * interleaver in front of that end. It then asks the injected IFilterThreadService to open a
 * thread on the device profile. The counter is read only after the run, so frames counted before a
 * failure still show in the result.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AcsCtt.Core.Tests.Private.Streaming.MediaProfile;
using AcsCtt.Core.Tests.Private.Streaming.Private.FilterChain;
using AcsCtt.Core.Tests.Private.Streaming.Private.FilterChain.Filters;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;
using Server.Common;
using Server.Streaming.MediaStreamingClient;

namespace AcsCtt.Core.Tests.Private.Streaming.Private
{
    internal class StreamingService : IStreamingService
    {
        private readonly IFilterThreadService filterThreadService;

        public StreamingService(IFilterThreadService filterThreadService)
        {
            this.filterThreadService = filterThreadService;
        }

        public async Task<StreamingResult> RunStreamAsync(DeviceTester.TestParameters parameters, MediaProfileInfo mediaProfileInfo, CancellationToken ct)
        {
            Log.Info("Creating filter chain.");

            var filename = CreateFilename(parameters.Locations.TestInstanceDirectory, mediaProfileInfo);
            // The counter sits first in this part of the chain, so it sees every frame that
            // reaches the verifier and writer. Its totals set VideoReceived and AudioReceived in
            // all three returns below.
            var counterFilter = new MediaFrameCounter
            {
                Output = new StreamContentVerifier(mediaProfileInfo)
                {
                    Output = new AsfWriter(filename)
                }
            };

            try
            {
                var filterThread = await CreateFilterThreadAsync(parameters, counterFilter, mediaProfileInfo, ct);

                // Passes parameters.MaxTimeToStream as the time limit. An
                // OperationCanceledException from this await or the one above is caught as a
                // normal stop.
                await filterThreadService.ExecuteAsync(filterThread, parameters.MaxTimeToStream);
            }
            catch (OperationCanceledException)
            {
                // Streaming stopped due to cancellation.
                Log.Info("Streaming stopped.");
            }
            catch (ServerException e)
            {
                // A ServerException or MediaException marks the run unsuccessful, but the flags
                // still reflect frames counted before the failure. Any other exception propagates
                // to the caller.
                Log.Warn("Streaming failed: {0}", e);
                return new StreamingResult(false, counterFilter.VideoFramesReceived > 0, counterFilter.AudioFramesReceived > 0);
            }
            catch (MediaException e)
            {
                Log.Warn("Streaming failed: {0}", e);
                return new StreamingResult(false, counterFilter.VideoFramesReceived > 0, counterFilter.AudioFramesReceived > 0);
            }

            // Reached on normal completion and after cancellation alike, so a cancelled run
            // reports success. The media-received flags then decide the test outcome.
            return new StreamingResult(true, counterFilter.VideoFramesReceived > 0, counterFilter.AudioFramesReceived > 0);
        }

        private async Task<IFilterThread> CreateFilterThreadAsync(DeviceTester.TestParameters parameters, IMediaFrameWriteFilter outputFilter, MediaProfileInfo mediaProfileInfo, CancellationToken ct)
        {
            // The returned head of the chain is what the thread writes into, and outputFilter ends
            // up at its tail.
            var filterThreadOutput = CreateFilterThreadOutputChain(outputFilter);
            // Careless mode is the inverse of RestrictiveMode, so a restrictive test run opens the
            // thread with useCarelessMode false.
            var filterThread = await filterThreadService.CreateFilterThreadAsync(
                parameters.Device,
                mediaProfileInfo.ProfileId,
                parameters.UserAgentName,
                filterThreadOutput,
                useCarelessMode: !parameters.RestrictiveMode,
                ct: ct);

            return filterThread;
        }

        private static IMediaFrameWriteFilter CreateFilterThreadOutputChain(IMediaFrameWriteFilter outputFilter)
        {
            // Each filter's Output is the next filter in line: sync-point filter, then a
            // discarder, then an interleaver, then the caller's filter. The discarder drops
            // invalid frames but keeps incomplete ones.
            var filterThreadOutput = new InitialVideoSyncPointFilter
            {
                Output = new MediaFrameDiscarder(discardIncompleteFrame: false, discardInvalidFrame: true)
                {
                    Output = new MediaFrameInterleaver
                    {
                        Output = outputFilter
                    }
                }
            };

            return filterThreadOutput;
        }

        private static string CreateFilename(string testInstanceDirectory, MediaProfileInfo mediaProfileInfo)
        {
            var videoProfile = mediaProfileInfo.Profile.VideoProfile;
            // The pattern is combined with the directory before formatting. An H264 profile
            // requested at 30 fps with audio yields
            // TestRecording_H264_<resolution>_30fps_audio.asf in the test instance directory.
            // Without audio the suffix is dropped.
            var filename = string.Format(
                CultureInfo.InvariantCulture,
                Path.Combine(testInstanceDirectory, "TestRecording_{0}_{1}_{2}fps{3}.{4}"),
                videoProfile.Encoding,
                videoProfile.Resolution,
                videoProfile.FrameRateRequest,
                mediaProfileInfo.IncludeAudio ? "_audio" : string.Empty,
                "asf");
            return filename;
        }
    }
}
