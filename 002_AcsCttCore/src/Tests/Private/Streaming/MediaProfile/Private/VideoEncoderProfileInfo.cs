/*
 * Holds the encoding, the built VideoProfile and the encoder capabilities it came from; all three
 * are set once in the constructor and are read-only from outside.
 */
using Telvonex.Onvif;
using Server.Streaming.MediaStreamingClient;

namespace AcsCtt.Core.Tests.Private.Streaming.MediaProfile.Private
{
    public class VideoEncoderProfileInfo
    {
        public VideoEncoderProfileInfo(
            VideoEncoding encoding,
            VideoProfile videoProfile,
            VideoEncoderCapabilities capabilities)
        {
            VideoProfile = videoProfile;
            Encoding = encoding;
            Capabilities = capabilities;
        }

        public VideoEncoding Encoding { get; private set; }

        /// <summary>
        /// The profile to set.
        /// </summary>
        public VideoProfile VideoProfile { get; private set; }

        public VideoEncoderCapabilities Capabilities { get; private set; }
    }
}
