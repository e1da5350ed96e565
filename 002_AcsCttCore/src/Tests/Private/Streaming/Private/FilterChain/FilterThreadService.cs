/*
 * Builds and runs an HTTP-tunnelled RTSP client for one device profile. CreateFilterThreadAsync
 * looks up the stream URLs and wires a client into a new filter thread that feeds the caller's
 * output filter. It returns that thread without running it. ExecuteAsync then runs the thread
 * through a FilterChainRunner until a timer cancels it, so the two calls are used in that order on
 * the same thread object.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;
using Telvonex.MediaStreaming.RtspClient;
using Telvonex.MediaStreaming.RtspClient.HttpConnection;
using Telvonex.Onvif;
using Telvonex.Onvif.Media;
using Server.Streaming.FilterThreads;

using IOnvifMediaUrlService = Server.Streaming.MediaStreamingClient.IOnvifMediaUrlService;

namespace AcsCtt.Core.Tests.Private.Streaming.Private.FilterChain
{
    internal class FilterThreadService : IFilterThreadService
    {
        private readonly IOnvifMediaUrlService mediaUrlService;

        public FilterThreadService(IOnvifMediaUrlService mediaUrlService)
        {
            this.mediaUrlService = mediaUrlService;
        }

        public async Task<IFilterThread> CreateFilterThreadAsync(
            OnvifDevice device,
            ProfileId profileId,
            string userAgentName,
            IMediaFrameWriteFilter outputFilter,
            bool useCarelessMode,
            CancellationToken ct)
        {
            // One lookup supplies both URLs: the RTSP URL goes into the session parameters and the
            // HTTP URL into the connection configuration.
            var mediaStreamUrls = await mediaUrlService.GetMediaStreamUrlsAsync(device, profileId, ct);

            // The thread is only configured here and is not started; ExecuteAsync drives it later.
            var filterThread = new ByteFilterThread(ThreadPriority.AboveNormal)
                               {
                                   ThreadName = "FilterThread",
                               };

            var rtspClientSessionParameters = new RtspClientSessionParameters(
                rtspStreamUri: mediaStreamUrls.RtspUrl,
                userAgent: userAgentName);

            // The HTTP connection authenticates with the device's own credential and uses a 60
            // second idle timeout, with the early keep-alive timeout set to 30 seconds.
            var httpConnectionConfiguration = new HttpConnectionConfiguration(
                destination: mediaStreamUrls.HttpUrl,
                credential: device.Credential,
                idleTimeout: TimeSpan.FromSeconds(60),
                emitEarlyKeepAliveTimeout: TimeSpan.FromSeconds(30),
                userAgent: userAgentName);

            var clockDriftSettings = ClockDriftSettings.Inactive;
            // Clock drift correction is left inactive, and the careless-mode flag from the caller
            // is passed straight through to the client configuration.
            var configuration = new HttpRtspClientConfiguration(
                rtspClientSessionParameters,
                httpConnectionConfiguration,
                clockDriftSettings,
                2500,
                null,
                null,
                useCarelessMode);
            // Attaches the client to the thread so the frames it receives reach outputFilter.
            HttpRtspClientInitializer.InitializeHttpRtspClient(filterThread, outputFilter, configuration);

            return filterThread;
        }

        public async Task ExecuteAsync(IFilterThread filterThread, TimeSpan maxTimeToStream)
        {
            using (var chainRunnerCancellationSource = new CancellationTokenSource())
            {
                var chainRunner = new FilterChainRunner(filterThread);
                var chainRunnerCancellationSourceCopy = chainRunnerCancellationSource;
                Log.Info("Streaming for ~{0} seconds.", maxTimeToStream.TotalSeconds);

                // The timer starts only when the runner invokes the callback, so the streaming
                // time counts from then and not from the call to ExecuteAsync. The token source is
                // disposed after the awaited run finishes.
                await chainRunner.ExecuteAsync(
                    () =>
                    {
                        // Cancelling the filter chain runner will cause the FilterThread to be stopped too.
                        chainRunnerCancellationSourceCopy.CancelAfter(maxTimeToStream);
                    },
                    chainRunnerCancellationSource.Token);
            }
        }
    }
}
