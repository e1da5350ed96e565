/*
 * Builds a video profile for an encoding on one video encoder instance, from that encoder's
 * capabilities.
 */
using Server.Streaming.MediaStreamingClient;

namespace AcsCtt.Core.Tests.Private.Streaming.MediaProfile.Private
{
    internal interface IVideoProfileFactory
    {
        VideoProfile Create(VideoEncoding encoding, VideoEncoderInstanceId encoderId, VideoEncoderCapabilities capabilities);
    }
}
