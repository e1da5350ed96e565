/*
 * An immutable set of values that the profile service writes into a device's encoder
 * configuration; FrameRateRequest also sets the GOV length there, and EncoderId must be the
 * instance read from the device's capabilities.
 */
namespace Server.Streaming.MediaStreamingClient
{
    /// <summary>
    /// The video a media profile asks one encoder for.
    /// </summary>
    public class VideoProfile
    {
        public VideoProfile(VideoEncoding encoding, IImageResolution resolution, int quality, int frameRateRequest, VideoEncoderInstanceId encoderId)
        {
            Encoding = encoding;
            Resolution = resolution;
            Quality = quality;
            FrameRateRequest = frameRateRequest;
            EncoderId = encoderId;
        }

        public VideoEncoding Encoding { get; }

        public IImageResolution Resolution { get; }

        public int Quality { get; }

        public int FrameRateRequest { get; }

        public VideoEncoderInstanceId EncoderId { get; }
    }
}
