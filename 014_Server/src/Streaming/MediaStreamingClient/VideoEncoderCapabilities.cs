using System.Collections.Generic;
using System.Linq;
using Telvonex.Onvif.Media;

namespace Server.Streaming.MediaStreamingClient
{
    /// <summary>
    /// What one encoder offers, read from its ONVIF encoder options: an entry per encoding it
    /// supports, and its quality range.
    /// </summary>
    public class VideoEncoderCapabilities
    {
        public VideoEncoderCapabilities(VideoEncoderOptions options)
        {
            Options = options;
            QualityRange = options.QualityRange;

            var encodings = new Dictionary<VideoEncoding, VideoEncodingCapabilities>();
            if (options.H264 != null)
            {
                encodings[VideoEncoding.H264] = Create(options.H264.ResolutionsAvailable, options.H264.FrameRateRange);
            }

            if (options.Jpeg != null)
            {
                encodings[VideoEncoding.Mjpeg] = Create(options.Jpeg.ResolutionsAvailable, options.Jpeg.FrameRateRange);
            }

            if (options.Mpeg4 != null)
            {
                encodings[VideoEncoding.Mpeg4] = Create(options.Mpeg4.ResolutionsAvailable, options.Mpeg4.FrameRateRange);
            }

            VideoEncodingCapabilities = encodings;
        }

        public IntRange QualityRange { get; }

        public IReadOnlyDictionary<VideoEncoding, VideoEncodingCapabilities> VideoEncodingCapabilities { get; }

        /// <summary>
        /// The options these capabilities were read from (GOV lengths and codec profiles).
        /// </summary>
        public VideoEncoderOptions Options { get; }

        private static VideoEncodingCapabilities Create(IEnumerable<VideoResolution> resolutions, IntRange frameRateRange)
        {
            return new VideoEncodingCapabilities(
                resolutions.Select(resolution => (IImageResolution)new ImageResolution(resolution.Width, resolution.Height)).ToList(),
                frameRateRange.Max);
        }
    }
}
