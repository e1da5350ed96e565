/*
 * Immutable video encoder settings: name, encoding, resolution, quality, rate limit and the
 * codec-specific MPEG-4 or H.264 block. Only the block that matches the encoding is required.
 */
namespace Telvonex.Onvif.Media
{
    public class VideoEncoderConfiguration
    {
        #region Public members
        public VideoEncoderConfiguration(string name, VideoEncoding videoEncoding, VideoResolution videoResolution, double quality, VideoRateLimit videoRateLimit, Mpeg4Configuration mpeg4Configuration, H264Configuration h264Configuration)
        {
            Name = name;
            VideoEncoding = videoEncoding;

            // The check reads the property set just above, so VideoEncoding must be assigned
            // first. H264 needs a non-null h264Configuration and Mpeg4 needs a non-null
            // mpeg4Configuration, while any other encoding checks neither.
            if (VideoEncoding == VideoEncoding.H264)
            {
                Telvonex.Core.Contracts.Parameter.RequiresNotNull(h264Configuration);
            }
            else if (VideoEncoding == VideoEncoding.Mpeg4)
            {
                Telvonex.Core.Contracts.Parameter.RequiresNotNull(mpeg4Configuration);
            }

            VideoResolution = videoResolution;
            Quality = quality;
            VideoRateLimit = videoRateLimit;
            // Both blocks are stored whatever the encoding, so an H264 configuration may still
            // carry a non-null Mpeg4Configuration.
            Mpeg4Configuration = mpeg4Configuration;
            H264Configuration = h264Configuration;
        }

        public string Name { get; private set; }

        public VideoEncoding VideoEncoding { get; private set; }

        public VideoResolution VideoResolution { get; private set; }

        public double Quality { get; private set; }

        public VideoRateLimit VideoRateLimit { get; private set; }

        public Mpeg4Configuration Mpeg4Configuration { get; private set; }

        public H264Configuration H264Configuration { get; private set; }
        #endregion
    }
}
