using System.Globalization;

namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// The encoding of a video stream. None: the stream has no video; Undefined (Unknown): an
    /// encoding this library does not know; Default: the device's own choice, for requests.
    /// JPEG is a stream of single images (RTP JPEG), MJPEG the same over HTTP multipart.
    /// </summary>
    public enum VideoEncoding
    {
        None = 0,
        Undefined = 1,
        Unknown = Undefined,
        Default = 2,
        Jpeg = 3,
        JPEG = Jpeg,
        Mjpeg = 4,
        MJPEG = Mjpeg,
        Mpeg4 = 5,
        H264 = 6,
        H265 = 7,
    }

    public static class VideoEncodingConverter
    {
        public static string ToText(VideoEncoding encoding)
        {
            switch (encoding)
            {
                case VideoEncoding.Jpeg:
                    return "JPEG";
                case VideoEncoding.Mjpeg:
                    return "M-JPEG";
                case VideoEncoding.Mpeg4:
                    return "MPEG-4";
                case VideoEncoding.H264:
                    return "H.264";
                case VideoEncoding.H265:
                    return "H.265";
                default:
                    return encoding.ToString();
            }
        }

        /// <summary>
        /// True when a stream of the given encoding is what was asked for: the same encoding,
        /// or JPEG images for an M-JPEG request and the other way round.
        /// </summary>
        internal static bool Matches(VideoEncoding requested, VideoEncoding actual)
        {
            return requested == actual || (IsJpeg(requested) && IsJpeg(actual));
        }

        private static bool IsJpeg(VideoEncoding encoding)
        {
            return encoding == VideoEncoding.Jpeg || encoding == VideoEncoding.Mjpeg;
        }
    }
}
