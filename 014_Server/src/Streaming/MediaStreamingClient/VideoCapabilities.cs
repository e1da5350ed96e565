using System.Collections.Generic;

namespace Server.Streaming.MediaStreamingClient
{
    /// <summary>
    /// The device's video encoders, in the order the device lists their configurations.
    /// </summary>
    public class VideoCapabilities
    {
        public VideoCapabilities(IReadOnlyList<KeyValuePair<VideoEncoderInstanceId, VideoEncoderCapabilities>> videoEncoderCapabilities)
        {
            VideoEncoderCapabilities = videoEncoderCapabilities;
        }

        public IReadOnlyList<KeyValuePair<VideoEncoderInstanceId, VideoEncoderCapabilities>> VideoEncoderCapabilities { get; }
    }
}
