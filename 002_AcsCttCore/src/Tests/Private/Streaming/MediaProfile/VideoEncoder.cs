/*
 * Pairs a video encoder configuration with the options that constrain it. Both properties stay
 * writable, so callers can replace either one after construction.
 */
using Telvonex.Onvif;
using Telvonex.Onvif.Media;

namespace AcsCtt.Core.Tests.Private.Streaming.MediaProfile
{
    public class VideoEncoder
    {
        public VideoEncoder(VideoEncoderConfigurationInfo configuration, VideoEncoderOptions encoderOptions)
        {
            this.Configuration = configuration;
            this.Options = encoderOptions;
        }

        public VideoEncoderConfigurationInfo Configuration { get; set; }
        
        public VideoEncoderOptions Options { get; set; }
    }
}
