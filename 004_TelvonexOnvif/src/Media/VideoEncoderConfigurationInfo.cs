/*
 * Immutable pairing of a video encoder configuration id with its settings and use count, all
 * stored as passed without null or range checks.
 */
namespace Telvonex.Onvif.Media
{
    public class VideoEncoderConfigurationInfo
    {
        public VideoEncoderConfigurationInfo(VideoEncoderConfigurationId id, VideoEncoderConfiguration videoEncoderConfiguration, int useCount)
        {
            Id = id;
            VideoEncoderConfiguration = videoEncoderConfiguration;
            UseCount = useCount;
        }

        public VideoEncoderConfigurationId Id { get; private set; }

        public VideoEncoderConfiguration VideoEncoderConfiguration { get; private set; }

        public int UseCount { get; private set; }
    }
}
