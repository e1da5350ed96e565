using System.Collections.Generic;

namespace Server.Streaming.MediaStreamingClient
{
    /// <summary>
    /// What an encoder offers for one encoding: its resolutions and its highest frame rate.
    /// </summary>
    public class VideoEncodingCapabilities
    {
        public VideoEncodingCapabilities(IReadOnlyList<IImageResolution> resolutions, int maxFrameRate)
        {
            Resolutions = resolutions;
            MaxFrameRate = maxFrameRate;
        }

        public IReadOnlyList<IImageResolution> Resolutions { get; }

        public int MaxFrameRate { get; }
    }
}
