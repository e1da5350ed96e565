using Telvonex.MediaStreaming;
using System;
using System.Globalization;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using AcsCore.VapixMediaStreaming.Private;

namespace AcsCore.VapixMediaStreaming
{
    /// <summary>
    /// Creates a uri based on the supplied VapixMediaStreamConfiguration to connect to the server.
    /// </summary>
    public static class VapixRtspUrlBuilder
    {
        /// <summary>
        /// This format has no query string. It carries only the host and a one-based view number,
        /// so codec, audio and overlay options cannot be expressed in it.
        /// </summary>
        private const string Mpeg4UrlFormat = "rtsp://{0}/mpeg4/{1}/media.amp";
        private const string TelvonexMediaUrlFormat = "rtsp://{0}/telvonex-media/media.amp?{1}";

        /// <summary>
        /// Generations below 5 get the mpeg4 path URL. Generation 5 and above, or an unknown
        /// generation, get the telvonex-media URL with query parameters.
        /// </summary>
        private const short VapixThreeCameraGeneration = 5;

        /// <summary>
        /// Returns the RTSP URL to start a live stream.
        /// </summary>
        /// <param name="configuration">The streaming configuration.</param>
        /// <param name="camera">The camera for this live stream.</param>
        /// <exception cref="MediaException">Thrown when the video configuration is invalid.</exception>
        public static Uri GetLiveUrl(VapixMediaStreamConfiguration configuration, TelvonexCamera camera)
        {
            Parameter.RequiresNotNull(configuration, nameof(configuration));
            Parameter.RequiresNotNull(camera, nameof(camera));

            // Cameras on the older path accept only MPEG-4 video. Any other configuration, or a
            // missing video configuration, throws instead of falling back.
            if (!SupportsTelvonexMediaUrl(camera))
            {
                return GetMpeg4Url(camera, configuration.VideoConfiguration);
            }

            return GetTelvonexMediaUrl(configuration, camera);
        }

        /// <summary>
        /// Returns a RTSP URL for playing back a recording.
        /// </summary>
        public static Uri GetPlaybackUrl(string recordingId, TelvonexCamera camera)
        {
            // The recording id is inserted without escaping, so it must already be valid in a
            // query string.
            var playbackUrlParameters = $"recordingid={recordingId}&pull=1";
            return GetTelvonexMediaUrl(camera, playbackUrlParameters);
        }

        /// <summary>
        /// Returns a RTSP URL for requesting metadata from the server.
        /// </summary>
        public static Uri GetMetadataUrl(ApplicationDataConfiguration applicationDataConfiguration, TelvonexCamera camera)
        {
            if (applicationDataConfiguration.ApplicationDataFormat != ApplicationDataFormat.Metadata)
            {
                throw new ArgumentException(
                    $"Format {ApplicationDataFormatConverter.ToText(applicationDataConfiguration.ApplicationDataFormat)} is not supported."
                    + $" The Metadata URL can only be used by the metadata format.",
                    nameof(applicationDataConfiguration));
            }

            // SubscriptionFilters is appended as raw query text after a trailing "&". It must
            // already be encoded, and an empty filter leaves the URL ending in "&".
            string metadataUrlParameters = "video=0&audio=0&metadata=1&event=on&" + applicationDataConfiguration.SubscriptionFilters;

            return GetTelvonexMediaUrl(camera, metadataUrlParameters);
        }

        /// <summary>Checks if the departed generation number requires the VAPIX 2 like URL which goes like: "rtsp://{0}/mpeg4/{1}/media.amp",
        /// or if it supports the multimedia parameters appended to "rtsp://{0}/telvonex-media/media.amp?".</summary>
        private static bool SupportsTelvonexMediaUrl(TelvonexCamera camera)
        {
            var firmwareGeneration = camera.FirmwareGeneration;
            if (firmwareGeneration == null)
            {
                // Unknown firmware => returning the most capable URL.
                Log.Warn("Unknown firmware version");
                // An unknown generation is treated as capable so that newer cameras reporting no
                // generation still get the full parameter set.
                return true;
            }

            return firmwareGeneration >= VapixThreeCameraGeneration;
        }

        /// <summary>
        /// Gets the VAPIX 2 like URL which goes "rtsp://{0}/mpeg4/{1}/media.amp", supporting only MPEG-4 and video.
        /// </summary>
        private static Uri GetMpeg4Url(TelvonexCamera camera, VideoConfiguration videoConfiguration)
        {
           // A null video configuration throws here too, because this path cannot disable video.
           if (videoConfiguration != null && videoConfiguration.EncodingConfiguration.Encoding == VideoEncoding.Mpeg4)
           {
                return new Uri(string.Format(CultureInfo.InvariantCulture, Mpeg4UrlFormat, camera.Address, videoConfiguration.Source.VideoViewIndex + 1));
           }
            else
           {
                throw new MediaException("The Vapix 2 RTSP URL type can only be used with MPEG-4");            
           }
        }

        private static Uri GetTelvonexMediaUrl(VapixMediaStreamConfiguration configuration, TelvonexCamera camera)
        {
            var queryParts = new UrlQueryParts();

            // The stream profile is added first, and every later parameter follows it in the
            // query.
            if (configuration.Profile != null)
            {
                queryParts.Add(MediaUrlParameters.StreamProfileParameter, configuration.Profile);
            }

            AddVideoParameters(queryParts, configuration.VideoConfiguration);
            AddAudioParameters(queryParts, configuration.AudioRequest);
            AddAnalyticsParameters(queryParts, configuration.AnalyticsRequest);

            // Failover recording is only ever requested with length 0.
            if (configuration.IsFailoverRecordingRequested)
            {
                AddFailoverParameter(queryParts);
            }

            // UrlQueryParts.ToString throws on an empty list. At least one part is guaranteed
            // here, because AddVideoParameters always adds either "video=0" or a camera parameter.
            var queryParameters = queryParts.ToString();
            return GetTelvonexMediaUrl(camera, queryParameters);
        }

        private static void AddAudioParameters(UrlQueryParts queryParts, AudioRequest audioRequest)
        {
            switch (audioRequest)
            {
                case AudioRequest.AudioRequired:
                    queryParts.Add(MediaUrlParameters.HasAudioParameter, MediaUrlParameters.EnabledValue);
                    break;

                case AudioRequest.NoAudio:
                    queryParts.Add(MediaUrlParameters.HasAudioParameter, MediaUrlParameters.DisabledValue);
                    break;

                // Unessential deliberately omits the audio parameter rather than sending a value.
                case AudioRequest.Unessential:
                    // Don't add anything about audio, let the device choose to give or not give audio with picture
                    break;

                default:
                    throw Asserter.FailException("Invalid audio request: {0}", audioRequest);
            }
        }

        private static void AddAnalyticsParameters(UrlQueryParts queryParts, AnalyticsRequest analyticsRequest)
        {
            switch (analyticsRequest)
            {
                case AnalyticsRequest.BoundingBox:
                    queryParts.Add(MediaUrlParameters.AnalyticsParameter, MediaUrlParameters.BoundingBoxValue);
                    break;

                case AnalyticsRequest.Polygon:
                    queryParts.Add(MediaUrlParameters.AnalyticsParameter, MediaUrlParameters.PolygonValue);
                    break;

                case AnalyticsRequest.NoAnalytics:
                    // Don't add anything about analytics, let the device choose to give or not give analytics with picture
                    break;

                default:
                    throw Asserter.FailException("Invalid analytics request: {0}", analyticsRequest);
            }
        }

        /// <summary>
        /// Creates the Telvonex Media URL with given parameters.
        /// </summary>
        private static Uri GetTelvonexMediaUrl(TelvonexCamera camera, string queryString)
        {
            // No port is included, so the default RTSP port is used.
            return new Uri(string.Format(CultureInfo.InvariantCulture, TelvonexMediaUrlFormat, camera.Address, queryString));
        }

        /// <summary>
        /// Add settings for a video channel.
        /// </summary>
        private static void AddVideoParameters(UrlQueryParts queryParts, VideoConfiguration videoConfiguration)
        {
            // A null video configuration disables video explicitly rather than leaving it to the
            // device, as in audio-only or metadata-style streams.
            if (videoConfiguration == null)
            {
                // Intentionally don't ask for any video
                queryParts.Add("video", MediaUrlParameters.DisabledValue);
                return;
            }

            AddVideoEnabledParameters(queryParts, videoConfiguration);
        }

        /// <summary>
        /// Add settings a video channel.
        /// </summary>
        private static void AddVideoEnabledParameters(UrlQueryParts queryParts, VideoConfiguration videoConfiguration)
        {
            Parameter.RequiresNotNull(videoConfiguration);

            queryParts.Add(MediaUrlParameters.CameraParameter, videoConfiguration.Source.VideoViewIndex + 1);

            // For MPEG-4 only the codec is sent. Frame rate, resolution, compression, key frame
            // interval and overview are all ignored for that encoding.
            if (videoConfiguration.EncodingConfiguration.Encoding == VideoEncoding.Mpeg4)
            {
                queryParts.Add(MediaUrlParameters.VideoCodecParameter, GetVideoFormatString(VideoEncoding.Mpeg4));
            }
            else
            {
                AddVideoConfigParameters(queryParts, videoConfiguration);
            }

            if (videoConfiguration.OverlayConfiguration != null)
            {
                AddOverlayParameters(queryParts, videoConfiguration.OverlayConfiguration);
            }
        }

        /// <summary>
        /// Adds all config parameters.
        /// </summary>
        private static void AddVideoConfigParameters(UrlQueryParts queryParts, VideoConfiguration configuration)
        {
            Parameter.RequiresNotNull(configuration);

            VideoEncodingConfiguration encodingConfiguration = configuration.EncodingConfiguration;

            // The device default encoding is used when no codec is set
            if (encodingConfiguration.Encoding != VideoEncoding.Default)
            {
                queryParts.Add(MediaUrlParameters.VideoCodecParameter, GetVideoFormatString(encodingConfiguration.Encoding));
            }

            // Set FPS. If not set, a media stream will be created with no stream config.
            if (configuration.TargetFrameRate.HasValue)
            {
                var targetFrameRate = configuration.TargetFrameRate.Value;
                int fps;
                // Unlike the MJPEG builder, RTSP always uses 0 for maximum, with no generation-2
                // value of 1000.
                if (targetFrameRate == VideoConfiguration.MaxTargetFrameRate)
                {
                    // 0 means "as big as possible".
                    fps = 0;
                }
                else if (targetFrameRate > 0)
                {
                    // Round to nearest integer up.
                    fps = (int)Math.Ceiling(targetFrameRate);
                }
                else
                {
                    throw new MediaException("Invalid target frame rate requested: " + targetFrameRate, ErrorMediaType.ConfigurationChange);
                }

                queryParts.Add(MediaUrlParameters.FrameRateParameter, fps);
            }

            SetVideoKeyFrameParameters(queryParts, encodingConfiguration);
            
            var resolution = encodingConfiguration.Resolution;
            if (!string.IsNullOrEmpty(resolution))
            {
                queryParts.Add(MediaUrlParameters.ResolutionParameter, resolution);
            }

            var compression = encodingConfiguration.Compression;
            if (compression != null)
            {
                queryParts.Add(MediaUrlParameters.CompressionParameter, compression.Value);
            }

            if (configuration.Source.UseOverview)
            {
                queryParts.Add(MediaUrlParameters.OverviewParameter, MediaUrlParameters.EnabledValue);
            }
        }

        private static void SetVideoKeyFrameParameters(UrlQueryParts queryParts, VideoEncodingConfiguration encodingConfiguration)
        {
            // Set key frame interval, if not asking for the default
            if (encodingConfiguration.KeyFrameInterval.HasValue)
            {
                // The interval is allowed only for H.264. Default, MPEG-4 and MJPEG all throw when
                // an interval is set, so callers must leave it null for those encodings.
                switch (encodingConfiguration.Encoding)
                {
                    case VideoEncoding.H264:
                        queryParts.Add(MediaUrlParameters.VideoKeyFrameIntervalParameter, encodingConfiguration.KeyFrameInterval.Value);
                        break;
                    case VideoEncoding.Mpeg4:
                    case VideoEncoding.Mjpeg:
                        throw new MediaException(
                            "Video key frame interval cannot be set for video encoding {0}. Use VapixMediaConfiguration.DefaultVideoKeyFrameInterval.",
                            VideoEncodingConverter.ToText(encodingConfiguration.Encoding));
                    default:

                        // This is here for when new VideoEncodings are added
                        throw new MediaException("Unknown video encoding: {0}", encodingConfiguration.Encoding);
                }
            }
        }

        private static void AddOverlayParameters(UrlQueryParts queryParts, VideoOverlayConfiguration configuration)
        {
            // Each overlay is sent only when explicitly true or false. Null leaves that overlay at
            // the camera setting.
            if (configuration.ShowClock.HasValue)
            {
                queryParts.Add(MediaUrlParameters.ShowClockParameter, GetEnabledOrDisabledValue(configuration.ShowClock.Value));
            }

            if (configuration.ShowDate.HasValue)
            {
                queryParts.Add(MediaUrlParameters.ShowDateParameter, GetEnabledOrDisabledValue(configuration.ShowDate.Value));
            }

            if (configuration.ShowText.HasValue)
            {
                queryParts.Add(MediaUrlParameters.ShowTextParameter, GetEnabledOrDisabledValue(configuration.ShowText.Value));
            }

            if (configuration.ShowImage.HasValue)
            {
                queryParts.Add(MediaUrlParameters.ShowOverlayImageParameter, GetEnabledOrDisabledValue(configuration.ShowImage.Value));
            }
        }

        /// <summary>Adds the "failoverrecordinglength=0" parameter to the URL, to request fail over recording if possible.</summary>
        private static void AddFailoverParameter(UrlQueryParts queryParts)
        {
            queryParts.Add("failoverrecordinglength", 0);
        }

        private static string GetVideoFormatString(VideoEncoding encoding)
        {
            switch (encoding)
            {
                case VideoEncoding.Mjpeg:
                    return MediaUrlParameters.MjpegVideoCodec;
                case VideoEncoding.Mpeg4:
                    return MediaUrlParameters.Mpeg4VideoCodec;
                case VideoEncoding.H264:
                    return MediaUrlParameters.H264VideoCodec;
                case VideoEncoding.H265:
                    return MediaUrlParameters.H265VideoCodec;
                default:
                    // Default is not mappable and throws. Callers must filter it out first, as
                    // AddVideoConfigParameters does.
                    throw Asserter.FailException("Unsupported video encoding: {0}", encoding);
            }
        }

        private static string GetEnabledOrDisabledValue(bool value)
        {
            return value ? MediaUrlParameters.EnabledValue : MediaUrlParameters.DisabledValue;
        }
    }
}
