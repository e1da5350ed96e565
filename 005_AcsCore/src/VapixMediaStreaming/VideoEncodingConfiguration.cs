using Telvonex.MediaStreaming;
using Telvonex.Core.Contracts;

namespace AcsCore.VapixMediaStreaming
{
    /// <summary>
    /// Contains video encoding parameters (video codec and compression specified as 0-100).
    /// </summary>
    public class VideoEncodingConfiguration
    {
        /// <summary>
        /// VideoEncodingConfiguration constructor
        /// </summary>
        /// <param name="encoding">The video encoding, defaults to the device default</param>
        /// <param name="resolution">The resolution that should be used formatted as [W]x[H]</param>
        /// <param name="compression">The quality set in the encoding settings (MJPEG, MPEG-4).</param>
        /// <param name="keyFrameInterval">The number of frames between key frames (typically only used with h.264).</param>
        public VideoEncodingConfiguration(VideoEncoding encoding = VideoEncoding.Default, string resolution = null,
                                          int? compression = null, int? keyFrameInterval = null)
        {
            // Undefined cannot be turned into a codec parameter. Default is allowed and means no
            // codec parameter is sent.
            Parameter.Requires(encoding != VideoEncoding.Undefined);

            if (compression != null)
            {
                // Compression is accepted only within 0 to 100 inclusive, and null means the
                // camera decides.
                Parameter.Requires(compression >= 0 && compression <= 100);
            }

            if (keyFrameInterval != null)
            {
                // An interval of 0 is accepted here. Any interval is rejected at URL time unless
                // the encoding is H.264.
                Parameter.Requires(keyFrameInterval >= 0);
            }

            Encoding = encoding;
            // Resolution is passed to the URL verbatim, so its format is not checked.
            Resolution = resolution;
            Compression = compression;
            KeyFrameInterval = keyFrameInterval;
        }

        /// <summary>
        /// Gets the video encoding - defaults to the device default.
        /// </summary>
        public VideoEncoding Encoding { get; private set; }

        /// <summary>
        /// Gets the requested image resolution.
        /// </summary>
        public string Resolution { get; private set; }

        /// <summary>
        /// Gets the compression setting. (MJPEG, MPEG-4)
        /// </summary>
        public int? Compression { get; private set; }

        /// <summary>
        /// Gets the number of frames between key frames (set null for device default). (H.264)
        /// </summary>
        public int? KeyFrameInterval { get; private set; }
    }
}
