namespace AcsCore.VapixMediaStreaming
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net;
    using System.Threading;

    using Telvonex.Core.Logging;
    using Telvonex.Core.Contracts;
    using Telvonex.MediaStreaming;
    using Telvonex.MediaStreaming.HttpMjpegClient;
    using Telvonex.MediaStreaming.Protocols.Rtsp;
    using Telvonex.MediaStreaming.RtspClient;
    using Telvonex.MediaStreaming.RtspClient.HttpConnection;

    /// <summary>
    /// This class is used to create filter threads that are connected to Vapix on cameras
    /// </summary>
    public class VapixFilterThreadCreator : IVapixFilterThreadCreator
    {
        private readonly string userAgentName;
        private readonly TimeSpan connectTimeout;
        private readonly TimeSpan keepConnectionTimeout;
        private readonly ClockDriftSettings clockDriftSettings;
        private readonly int maxNumberBufferedFrames;
        private readonly int maxRtpSequenceNumberGap;
        private readonly int maxNonSyncPointFrames;
        private readonly bool allowBasicAuthentication;

        /// <summary>
        /// Initializes a new instance of the <see cref="VapixFilterThreadCreator"/> class.
        /// </summary>
        /// <param name="userAgentName">Name of the user agent.</param>
        public VapixFilterThreadCreator(string userAgentName)
            : this(userAgentName, TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(30), new ClockDriftSettings(TimeSpan.FromMilliseconds(100), TimeSpan.MaxValue, 0.5), 100, 2500)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VapixFilterThreadCreator"/> class.
        /// </summary>
        /// <param name="userAgentName">Name of the user agent.</param>
        /// <param name="connectTimeout">The connect timeout when connecting to camera.</param>
        /// <param name="keepConnectionTimeout">The timeout to keep the connection alive when no data is received.</param>
        /// <param name="clockDriftSettings">The clock drift settings.</param>
        /// <param name="maxNumberBufferedFrames">The max number buffered frames.</param>
        /// <param name="maxRtpSequenceNumberGap">Max gap that is considered an allowed reordering for RTP.
        /// Gaps larger than this indicates a serious problem where a stream is corrupt and will be dropped.</param>
        public VapixFilterThreadCreator(
            string userAgentName, 
            TimeSpan connectTimeout,
            TimeSpan keepConnectionTimeout,
            ClockDriftSettings clockDriftSettings,
            int maxNumberBufferedFrames,
            int maxRtpSequenceNumberGap,
            bool allowBasicAuthentication = true)
        {
            this.userAgentName = userAgentName;
            this.connectTimeout = connectTimeout;
            this.keepConnectionTimeout = keepConnectionTimeout;
            this.clockDriftSettings = clockDriftSettings;
            this.maxNumberBufferedFrames = maxNumberBufferedFrames;
            this.maxRtpSequenceNumberGap = maxRtpSequenceNumberGap;
            this.allowBasicAuthentication = allowBasicAuthentication;
            // Fixed at 1000 and not taken from any constructor, so every instance limits runs of
            // non-sync-point frames to the same count.
            this.maxNonSyncPointFrames = 1000;
        }

        /// <summary>
        /// Creates a filter thread based on the camera and the configuration settings passed.
        /// This filter thread is not started.
        /// </summary>
        /// <param name="mediaFrameWriteFilter"> 
        /// This filter is where the media frames are sent to.
        /// Notice that all implementations of FilterThread stops all possible source filters if
        /// they encounter an exception.
        /// </param>
        /// <param name="camera">The camera.</param>
        /// <param name="configuration">The configuration.</param>
        /// <returns>
        /// A filter thread that is connected to the camera.
        /// </returns>
        public IFilterThread Create(IMediaFrameWriteFilter mediaFrameWriteFilter, TelvonexCamera camera, VapixMediaStreamConfiguration configuration)
        {
            return this.Create(mediaFrameWriteFilter, camera, configuration, null, null);
        }

        /// <summary>
        /// Creates a filter thread based on the camera and the configuration settings passed.
        /// This filter thread is not started.
        /// </summary>
        /// <param name="mediaFrameWriteFilter">
        /// This filter is where the media frames are sent to.
        /// Notice that an implementation of FilterThread can stop both the filter thread
        /// and all of its source threads, if any exceptions are encountered at runtime.
        /// </param>
        /// <param name="camera">The camera.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="streamParameterReceived">Gets fired when a RTSP Stream is Parameter is Received.</param>
        /// <param name="mediaTimeMappingUpdated">Gets updated after writing SDP with media to time mapping. Used for debugging.</param>
        /// <returns>A filter thread that is created but not started.</returns>
        public IFilterThread Create(IMediaFrameWriteFilter mediaFrameWriteFilter, TelvonexCamera camera, VapixMediaStreamConfiguration configuration, StreamParameterReceivedAction streamParameterReceived, Action<DateTime, DateTime> mediaTimeMappingUpdated)
        {
            Parameter.RequiresNotNull(mediaFrameWriteFilter);
            Parameter.RequiresNotNull(camera);
            Parameter.RequiresNotNull(configuration);

            // The thread is only configured here and returned unstarted; the caller starts it.
            var result = new ByteFilterThread(ThreadPriority.AboveNormal);

            // The buffer sits at the end of every chain, so at most maxNumberBufferedFrames frames
            // wait for the caller's filter.
            var asynchronousFrameBuffer = new AsynchronousFrameBuffer(this.maxNumberBufferedFrames);
            asynchronousFrameBuffer.Output = mediaFrameWriteFilter;

            // Computed before the video branch because both the audio-only and the video paths
            // need the accepted audio set.
            IEnumerable<AudioEncoding> acceptedAudioEncodings = GetAcceptedAudioEncodings(configuration.AudioRequest);

            VideoConfiguration videoConfiguration = configuration.VideoConfiguration;
            // A null video configuration means an audio-only stream, which is only valid when
            // audio is requested.
            if (videoConfiguration == null) // Camera only to stream audio.
            {
                result.ThreadName = camera.Address;

                // Audio-only with no audio would give an empty stream, so it is rejected before
                // any filter is built.
                if (configuration.AudioRequest == AudioRequest.NoAudio)
                {
                    throw new ArgumentException("Either video or audio must be requested.", "configuration");
                }

                // VideoEncoding.None makes the verifier reject any video that arrives on an
                // audio-only stream.
                var mediaFormatVerifier = new MediaFormatVerifier(VideoEncoding.None, acceptedAudioEncodings); // Video is not available, so don't accept it.
                mediaFormatVerifier.Output = asynchronousFrameBuffer;

                this.BuildRtspFilters(result, camera, configuration, mediaFormatVerifier, streamParameterReceived, mediaTimeMappingUpdated);
            }
            else // There will be video, maybe with audio as well.
            {
                result.ThreadName = camera.Address + "/" + videoConfiguration.Source.VideoViewIndex;

                VideoEncoding requestedVideoEncoding = videoConfiguration.EncodingConfiguration.Encoding;
                var mediaFormatVerifier = new MediaFormatVerifier(requestedVideoEncoding, acceptedAudioEncodings);
                mediaFormatVerifier.Output = asynchronousFrameBuffer;

                // MJPEG goes over multipart HTTP, while H.264 and H.265 go over RTSP tunnelled in
                // HTTP; other encodings, such as JPEG, are rejected here.
                switch (requestedVideoEncoding)
                {
                    case VideoEncoding.Mjpeg:
                        this.BuildMultipartHttpMjpegFilters(
                            result,
                            camera,
                            videoConfiguration,
                            mediaFormatVerifier);
                        break;
                    case VideoEncoding.H264:
                    case VideoEncoding.H265:
                        this.BuildRtspFilters(result, camera, configuration, mediaFormatVerifier, streamParameterReceived, mediaTimeMappingUpdated);
                        break;
                    default:
                        throw new ArgumentException(
                            string.Format(CultureInfo.InvariantCulture, "VideoEncoding {0} is not supported.", requestedVideoEncoding),
                            "configuration");
                }
            }
            
            return result;
        }

        /// <summary>
        /// Creates a filter thread based on the camera and the configuration settings passed.
        /// This filter thread is not started.
        /// </summary>
        /// <param name="mediaFrameWriteFilter"> 
        /// This filter is where the media frames are sent to.
        /// Notice that all implementations of FilterThread stops all possible source filters if
        /// they encounter an exception.
        /// </param>
        /// <param name="camera">The camera.</param>
        /// <param name="applicationDataConfiguration">The application data configuration.</param>
        /// <returns>
        /// A filter thread that is connected to the camera.
        /// </returns>
        public IFilterThread Create(IMediaFrameWriteFilter mediaFrameWriteFilter, TelvonexCamera camera, ApplicationDataConfiguration applicationDataConfiguration)
        {
            Parameter.RequiresNotNull(mediaFrameWriteFilter);
            Parameter.RequiresNotNull(camera);
            Parameter.RequiresNotNull(applicationDataConfiguration);

            var result = new ByteFilterThread(ThreadPriority.AboveNormal);
            result.ThreadName = camera.Address + "/" + camera.VideoSource;

            var asynchronousFrameBuffer = new AsynchronousFrameBuffer(this.maxNumberBufferedFrames);
            asynchronousFrameBuffer.Output = mediaFrameWriteFilter;

            ApplicationDataFormat applicationDataFormat = applicationDataConfiguration.ApplicationDataFormat;
            // Only metadata is handled; every other application data format throws rather than
            // building an empty chain.
            if (applicationDataFormat == ApplicationDataFormat.Metadata)
            {
                this.BuildMetadataRtspFilters(
                    result,
                    camera,
                    applicationDataConfiguration,
                    asynchronousFrameBuffer);
            }
            else
            {
                throw new ArgumentException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Application data format {0} is not supported.",
                        applicationDataConfiguration.ApplicationDataFormat),
                    "applicationDataConfiguration");
            }

            return result;
        }

        /// <summary>
        /// Creates a filter thread that starts a RTSP client that records from a camera's local storage.
        /// This filter thread is not started.
        /// </summary>
        /// <param name="mediaFrameWriteFilter">
        /// This filter is where the media frames are sent to.
        /// Notice that an implementation of FilterThread can stop both the filter thread
        /// and all of its source threads, if any exceptions are encountered at runtime.
        /// </param>
        /// <param name="camera">The camera.</param>
        /// <param name="recordingId">A string uniquely identifying the recording.</param>
        /// <param name="mediaStartTime">The starting time for the access unit time mapping of each media stream.</param>
        /// <returns>
        /// A filter thread that is created but not started.
        /// </returns>
        public IFilterThread Create(IMediaFrameWriteFilter mediaFrameWriteFilter, TelvonexCamera camera, string recordingId, DateTime mediaStartTime)
        {
            // No null check is made on recordingId; it is passed unchanged to the playback URL
            // builder.
            Log.Debug("Create local storage recording for {0}", recordingId);

            Parameter.RequiresNotNull(mediaFrameWriteFilter);
            Parameter.RequiresNotNull(camera);

            var result = new ByteFilterThread(ThreadPriority.AboveNormal);
            result.ThreadName = camera.Address + "/" + camera.VideoSource;

            var asynchronousFrameBuffer = new AsynchronousFrameBuffer(this.maxNumberBufferedFrames);
            asynchronousFrameBuffer.Output = mediaFrameWriteFilter;

            this.BuildLocalStorageRtspFilters(result, camera, recordingId, mediaStartTime, asynchronousFrameBuffer);

            return result;
        }

        /// <summary>
        /// Gets the accepted audio encodings.
        /// </summary>
        /// <param name="audioRequest">The audio request.</param>
        /// <returns>
        /// A collection of audio encodings.
        /// </returns>
        private static IEnumerable<AudioEncoding> GetAcceptedAudioEncodings(AudioRequest audioRequest)
        {
            // Unessential accepts None as well as the real codecs, so a stream without audio still
            // passes the verifier; AudioRequired leaves None out so a missing audio track fails.
            switch (audioRequest)
            {
                case AudioRequest.AudioRequired:
                    return new List<AudioEncoding> { AudioEncoding.Aac, AudioEncoding.G711, AudioEncoding.G726, AudioEncoding.Pcm };
                case AudioRequest.NoAudio:
                    return new List<AudioEncoding> { AudioEncoding.None };
                case AudioRequest.Unessential:
                    return new List<AudioEncoding> { AudioEncoding.None, AudioEncoding.Aac, AudioEncoding.G711, AudioEncoding.G726, AudioEncoding.Pcm };
                default:
                    throw Asserter.FailException("Invalid audio request: {0}", audioRequest);
            }
        }

        /// <summary>
        /// Gets the parameter names to also get for a given stream configuration.
        /// </summary>
        /// <param name="configuration">The stream configuration.</param>
        /// <returns>
        /// A list of parameter names.
        /// </returns>
        private static List<string> GetParameterNamesToGet(VapixMediaStreamConfiguration configuration)
        {
            var parameterNamesToGet = new List<string>();

            // The failover recording parameter is only requested when asked for; otherwise the
            // list stays empty but is never null.
            if (configuration.IsFailoverRecordingRequested)
            {
                parameterNamesToGet.Add(RtspParameter.FailoverRecordingParameterName);
            }

            return parameterNamesToGet;
        }

        /// <summary>
        /// Builds the RTSP filters.
        /// </summary>
        /// <param name="filterThread">The filter thread.</param>
        /// <param name="camera">The camera.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="mediaFrameWriteFilter">The media frame write filter.</param>
        /// <param name="streamParameterReceived">Gets fired when a RTSP Stream is Parameter is Received.</param>
        /// <param name="mediaTimeMappingUpdated">Gets updated after writing SDP with media to time mapping. Used for debugging.</param>
        private void BuildRtspFilters(ByteFilterThread filterThread, TelvonexCamera camera, VapixMediaStreamConfiguration configuration, IMediaFrameWriteFilter mediaFrameWriteFilter, StreamParameterReceivedAction streamParameterReceived, Action<DateTime, DateTime> mediaTimeMappingUpdated)
        {
            var uri = VapixRtspUrlBuilder.GetLiveUrl(configuration, camera);

            var httpConnectionConfiguration = this.GetHttpConnectionConfiguration(camera, uri);

            var parameterNamesToGet = GetParameterNamesToGet(configuration);

            // The flag is true only for firmware generation 4 with no audio requested; a null
            // generation never sets it.
            var sessionParameters = new RtspClientSessionParameters(
                uri,
                this.userAgentName,
                parameterNamesToGet,
                camera.FirmwareGeneration == 4 && configuration.AudioRequest == AudioRequest.NoAudio,
                null,
                allowBasicAuthentication: this.allowBasicAuthentication,
                mediaTimeMappingUpdated: mediaTimeMappingUpdated);

            // Should there be video, we must make sure there is an initial i-frame.
            IMediaFrameWriteFilter initialSyncPointFilterContainer;
            // Only H.264 and H.265 need an initial sync point, because their non-key frames can't
            // be decoded without an earlier i-frame; audio-only streams skip this filter.
            if (configuration.VideoConfiguration != null
                && (configuration.VideoConfiguration.EncodingConfiguration.Encoding == VideoEncoding.H264
                    || configuration.VideoConfiguration.EncodingConfiguration.Encoding == VideoEncoding.H265))
            {
                initialSyncPointFilterContainer = new InitialVideoSyncPointFilter { Output = mediaFrameWriteFilter };
            }
            else
            {
                initialSyncPointFilterContainer = mediaFrameWriteFilter;
            }

            // Chain order is limiter, then optional initial sync point filter, then format
            // verifier, then buffer; the limiter sees frames first.
            IMediaFrameWriteFilter nonSyncPointLimiter = new NonSyncPointLimiter(this.maxNonSyncPointFrames) { Output = initialSyncPointFilterContainer };

            var httpRtspClientConfiguration = new HttpRtspClientConfiguration(
                sessionParameters,
                httpConnectionConfiguration,
                this.clockDriftSettings,
                this.maxRtpSequenceNumberGap,
                null,
                streamParameterReceived);

            HttpRtspClientInitializer.InitializeHttpRtspClient(filterThread, nonSyncPointLimiter, httpRtspClientConfiguration);
        }

        /// <summary>
        /// Builds the metadata RTSP filters.
        /// </summary>
        /// <param name="filterThread">The filter thread.</param>
        /// <param name="camera">The camera.</param>
        /// <param name="applicationDataConfiguration">The application data configuration.</param>
        /// <param name="mediaFrameWriteFilter">The media frame write filter.</param>
        private void BuildMetadataRtspFilters(ByteFilterThread filterThread, TelvonexCamera camera, ApplicationDataConfiguration applicationDataConfiguration, IMediaFrameWriteFilter mediaFrameWriteFilter)
        {
            var uri = VapixRtspUrlBuilder.GetMetadataUrl(applicationDataConfiguration, camera);

            // Metadata streams get no extra parameter names and no sync point or non-sync-point
            // filters, since they carry no video frames.
            RtspClientSessionParameters sessionParameters = new RtspClientSessionParameters(
                uri,
                this.userAgentName,
                null,
                allowBasicAuthentication: this.allowBasicAuthentication);

            var httpConnectionConfiguration = this.GetHttpConnectionConfiguration(camera, uri);

            var httpRtspClientConfiguration = new HttpRtspClientConfiguration(
                sessionParameters,
                httpConnectionConfiguration,
                this.clockDriftSettings,
                this.maxRtpSequenceNumberGap);

            HttpRtspClientInitializer.InitializeHttpRtspClient(filterThread, mediaFrameWriteFilter, httpRtspClientConfiguration);
        }

        /// <summary>
        /// Builds the local storage RTSP filters.
        /// </summary>
        /// <param name="filterThread">The filter thread.</param>
        /// <param name="camera">The camera.</param>
        /// <param name="recordingId">A string uniquely identifying the recording.</param>
        /// <param name="mediaStartTime">The starting time for the access unit time mapping of each media stream.</param>
        /// <param name="mediaFrameWriteFilter">The media frame write filter.</param>
        private void BuildLocalStorageRtspFilters(ByteFilterThread filterThread, TelvonexCamera camera, string recordingId, DateTime mediaStartTime, IMediaFrameWriteFilter mediaFrameWriteFilter)
        {
            // Playback always passes through the initial sync point filter, whatever the
            // recording's encoding.
            InitialVideoSyncPointFilter initialSyncPointFilter = new InitialVideoSyncPointFilter { Output = mediaFrameWriteFilter };
            var uri = VapixRtspUrlBuilder.GetPlaybackUrl(recordingId, camera);

            var sessionParameters = new RtspClientSessionParameters(
                uri,
                this.userAgentName,
                null,
                allowBasicAuthentication: this.allowBasicAuthentication,
                trackRTPOltMapping: mediaStartTime);

            var httpConnectionConfiguration = this.GetHttpConnectionConfiguration(camera, uri);

            var httpRtspClientConfiguration = new HttpRtspClientConfiguration(
                sessionParameters,
                httpConnectionConfiguration,
                this.clockDriftSettings,
                this.maxRtpSequenceNumberGap);

            HttpRtspClientInitializer.InitializeHttpRtspClient(filterThread, initialSyncPointFilter, httpRtspClientConfiguration);
        }

        /// <summary>
        /// Gets the HTTP connection configuration.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="rtspUrl">The RTSP URL.</param>
        /// <returns>An HTTP connection configuration.</returns>
        private HttpConnectionConfiguration GetHttpConnectionConfiguration(TelvonexCamera camera, Uri rtspUrl)
        {
            var uriBuilder = new UriBuilder(rtspUrl)
            {
                Scheme = camera.GetSchemaValue(),
                Query = string.Empty,
                Fragment = string.Empty,
                Port = camera.HttpPort
            };

            // The certificate callback and interface id come from the camera, so HTTPS validation
            // is set per camera.
            var httpConnectionConfiguration = new HttpConnectionConfiguration(
                uriBuilder.Uri,
                new NetworkCredential(camera.UserName, camera.Password),
                this.connectTimeout,
                this.keepConnectionTimeout,
                this.userAgentName,
                allowBasicAuthentication: this.allowBasicAuthentication,
                remoteCertificateValidationCallback: camera.RemoteCertificateValidationCallback,
                interfaceId: camera.InterfaceId);

            return httpConnectionConfiguration;
        }

        /// <summary>
        /// Builds the filters needed for Multipart HTTP MJPEG video and connects them together.
        /// </summary>
        /// <param name="filterThread">The filter thread.</param>
        /// <param name="camera">The camera.</param>
        /// <param name="videoConfiguration">The video configuration.</param>
        /// <param name="mediaFrameWriteFilter">The media frame write filter.</param>
        private void BuildMultipartHttpMjpegFilters(ByteFilterThread filterThread, TelvonexCamera camera, VideoConfiguration videoConfiguration, IMediaFrameWriteFilter mediaFrameWriteFilter)
        {
            var jpegImageUri = VapixMjpegUrlBuilder.GetUrl(camera, videoConfiguration);
            // No certificate callback is passed on the MJPEG path, unlike the RTSP connection
            // configuration.
            var credentials = new NetworkCredential(camera.UserName, camera.Password);

            var mjpegCameraConnector = new MjpegCameraConnector(
                new MjpegCameraConnectorParameters(
                    jpegImageUri,
                    credentials,
                    this.connectTimeout,
                    this.keepConnectionTimeout,
                    this.userAgentName,
                    allowBasicAuthentication: this.allowBasicAuthentication,
                    interfaceId: camera.InterfaceId));

            MjpegMultipartParser mjpegMultipartParser = new MjpegMultipartParser();
            // The clock drift tolerance is reused for JPEG timestamping, and the keep-connection
            // timeout also bounds the parser.
            var jpegFrameParser = new JpegFrameParser(this.keepConnectionTimeout, this.clockDriftSettings.Tolerance);

            // The connector is both source and input, so the thread reads bytes from it and pushes
            // them into the multipart parser.
            filterThread.Source = mjpegCameraConnector;
            filterThread.Input = mjpegCameraConnector;
            filterThread.Output = mjpegMultipartParser;

            // Order is connector, multipart parser, JPEG frame parser, verifier; the parser must
            // split parts before frames are parsed.
            mjpegMultipartParser.Output = jpegFrameParser;
            jpegFrameParser.Output = mediaFrameWriteFilter;
        }
    }
}
