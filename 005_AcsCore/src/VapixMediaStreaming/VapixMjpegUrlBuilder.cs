using System;
using System.Globalization;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;
using AcsCore.VapixMediaStreaming.Private;

namespace AcsCore.VapixMediaStreaming
{
    /// <summary>
    /// Builds HTTP motion-JPEG URLs. The firmware generation picks the frame-rate parameter name
    /// and whether "showlength" is added.
    /// </summary>
    public static class VapixMjpegUrlBuilder
    {
        /// <summary>
        /// Returns the URL for an MJPEG video stream.
        /// </summary>
        /// <param name="camera">The camera for which the URL should return MJPEG.</param>
        /// <param name="videoConfiguration">The configuration of the video.</param>
        /// <returns>Returns the URL for the MJPEG stream.</returns>
        /// <exception cref="MediaException">Thrown when the video encoding is not M-JPEG.</exception>
        public static Uri GetUrl(TelvonexCamera camera, VideoConfiguration videoConfiguration)
        {
            Parameter.RequiresNotNull(camera, nameof(camera));
            Parameter.RequiresNotNull(videoConfiguration, nameof(videoConfiguration));

            var videoEncoding = videoConfiguration.EncodingConfiguration.Encoding;
            if (videoEncoding != VideoEncoding.Mjpeg)
            {
                throw new MediaException("Video encoding must be M-JPEG. Found {0}.", VideoEncodingConverter.ToText(videoEncoding));
            }

            var queryParameters = new UrlQueryParts();

            // VideoViewIndex is zero-based but the camera parameter counts from 1, so view 0
            // becomes "camera=1".
            queryParameters.Add(MediaUrlParameters.CameraParameter, videoConfiguration.Source.VideoViewIndex + 1);

            // Parameters are appended in call order, so the query always reads camera, frame rate,
            // resolution, compression, then the generation-specific and overview parts.
            SetFpsRequestText(queryParameters, camera, videoConfiguration.TargetFrameRate);
            SetVideoResolutionText(queryParameters, videoConfiguration.EncodingConfiguration.Resolution);
            SetVideoCompressionText(queryParameters, videoConfiguration.EncodingConfiguration.Compression);

            // Only generation 2 gets an extra parameter. A null or unexpected generation logs a
            // warning and builds the URL as for generations 4 and 5.
            switch (camera.FirmwareGeneration)
            {
                case 2:
                    queryParameters.Add("showlength", MediaUrlParameters.EnabledValue);
                    break;
                case 4:
                case 5:
                    break;
                case null:
                    Log.Warn("Unknown firmware version");
                    break;
                default:
                    Log.Warn("Unexpected firmware version: \"{0}\"", camera.FirmwareGeneration);
                    break;
            }

            if (videoConfiguration.Source.UseOverview)
            {
                queryParameters.Add(MediaUrlParameters.OverviewParameter, MediaUrlParameters.EnabledValue);
            }

            // Formatting uses the invariant culture so the port and numbers never pick up
            // locale-specific separators.
            return new Uri(string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/telvonex-cgi/mjpg/video.cgi?{2}", camera.Address, camera.HttpPort, queryParameters));
        }

        /// <summary>
        /// Sets the requested frames per second in the query parameters.
        /// </summary>
        private static void SetFpsRequestText(UrlQueryParts queryParts, TelvonexCamera camera, double? targetFrameRate)
        {
            // A null target frame rate adds no frame-rate parameter, which leaves the choice to
            // the camera.
            if (targetFrameRate.HasValue)
            {
                var fps = GetFps(targetFrameRate.Value, camera);
                SetFpsRequestText(queryParts, camera, fps);
            }
        }

        /// <summary>
        /// Sets the requested frames per second in the query parameters.
        /// </summary>
        private static void SetFpsRequestText(UrlQueryParts queryParts, TelvonexCamera camera, int fps)
        {
            // Generation 2 takes "req_fps". All other generations, including unknown ones, take
            // "fps".
            switch (camera.FirmwareGeneration)
            {
                case 2:
                    queryParts.Add("req_fps", fps);
                    break;

                case 4:
                case 5:
                    queryParts.Add(MediaUrlParameters.FrameRateParameter, fps);
                    break;

                case null:
                    Log.Warn("Unknown firmware version");
                    queryParts.Add(MediaUrlParameters.FrameRateParameter, fps);
                    break;

                default:
                    Log.Warn("Unexpected firmware version: \"{0}\"", camera.FirmwareGeneration);
                    queryParts.Add(MediaUrlParameters.FrameRateParameter, fps);
                    break;
            }
        }

        /// <summary>
        /// Gets the frame rate that should be used in the request.
        /// </summary>
        /// <param name="targetFrameRate">The requested frame rate.</param>
        /// <param name="camera">The camera that should deliver the frames.</param>
        /// <returns>Returns the frame rate that should be used in the request.</returns>
        /// <exception cref="MediaException">Thrown when the frame rate is invalid.</exception>
        private static int GetFps(double targetFrameRate, TelvonexCamera camera)
        {
            // The sentinel is compared exactly. MaxTargetFrameRate is never assigned, so it holds
            // the default 0.0, and a requested 0 means "maximum", not "invalid".
            if (targetFrameRate == VideoConfiguration.MaxTargetFrameRate)
            {
                // For VAPIX2, "framerate=1000" means "make the framerate as big as possible".
                // For VAPIX3 and VAPIX4, 0 means "as big as possible".
                return camera.FirmwareGeneration == 2 ? 1000 : 0;
            }

            // Fractional rates round up, so 12.5 becomes 13 and 0.2 becomes 1. Negative values and
            // NaN fall through to the exception.
            if (targetFrameRate > 0)
            {
                // Round to nearest integer up.
                return (int)Math.Ceiling(targetFrameRate);
            }

            throw new MediaException("Invalid target frame rate requested: " + targetFrameRate, ErrorMediaType.ConfigurationChange);
        }

        /// <summary>
        /// Sets the requested resolutions in the query parameters.
        /// </summary>
        private static void SetVideoResolutionText(UrlQueryParts queryParts, string resolution)
        {
            // Null and empty resolutions are both skipped, so the camera's own default applies.
            if (!string.IsNullOrEmpty(resolution))
            {
                queryParts.Add(MediaUrlParameters.ResolutionParameter, resolution);
            }
        }

        /// <summary>
        /// Sets the requested compression in the query parameters.
        /// </summary>
        private static void SetVideoCompressionText(UrlQueryParts queryParts, int? compression)
        {
            if (compression != null)
            {
                queryParts.Add(MediaUrlParameters.CompressionParameter, compression.Value);
            }
        }
    }
}
