using Telvonex.Core.Contracts;
using Telvonex.MediaStreaming;

namespace AcsCore.VapixMediaStreaming
{
    /// <summary>
    /// Contains configurable data for all the video formats the server supports.
    /// </summary>
    public class VideoConfiguration
    {
        /// <summary>
        /// Data for streaming video from Telvonex Media server.
        /// </summary>
        /// <param name="source">The video source for this stream.</param>
        /// <param name="encodingConfiguration">The video encoding configuration.</param>
        /// <param name="targetFrameRate">Gets or sets the desired (target) frame rate. The default value is null,
        /// which means that no requirement for frame rate has been set, Set it to MaxTargetFrameRate to target maximum frame rate.</param>
        /// <param name="overlayConfiguration">Overlay configuration.</param>
        public VideoConfiguration(
            VideoView source,
            VideoEncodingConfiguration encodingConfiguration,
            double? targetFrameRate = null,
            VideoOverlayConfiguration overlayConfiguration = null)
        {
            // Both builders dereference Source and EncodingConfiguration without null checks, so
            // they must be set here.
            Parameter.RequiresNotNull(source, nameof(source));
            Parameter.RequiresNotNull(encodingConfiguration, nameof(encodingConfiguration));

            Source = source;
            EncodingConfiguration = encodingConfiguration;
            // Not validated here. A value that is neither MaxTargetFrameRate nor positive is only
            // rejected when a URL is built.
            TargetFrameRate = targetFrameRate;
            OverlayConfiguration = overlayConfiguration;
        }

        /// <summary>
        /// Gets the camera view.
        /// </summary>
        public VideoView Source { get; private set; }

        /// <summary>
        /// Gets the encoding configuration.
        /// </summary>
        public VideoEncodingConfiguration EncodingConfiguration { get; private set; }

        /// <summary>
        /// Gets the desired (target) frame rate. The default value is null, which means that no requirement for frame rate has been set.
        /// </summary>
        public double? TargetFrameRate { get; private set; }

        /// <summary>
        /// Gets the overlay configuration.
        /// </summary>
        public VideoOverlayConfiguration OverlayConfiguration { get; private set; }

        /// <summary>
        /// Never assigned, so its value is 0.0. A target frame rate of 0 therefore means "as fast
        /// as possible" to both URL builders.
        /// </summary>
        public static readonly double MaxTargetFrameRate;
    }
}
