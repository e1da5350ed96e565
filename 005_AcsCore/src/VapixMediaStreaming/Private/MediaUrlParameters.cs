/*
 * Names and values shared by the MJPEG and RTSP URL builders for their query strings: parameter
 * names such as camera, fps, resolution and compression, codec values for videocodec, box and
 * polygon for analytics, and 0 and 1 as off and on.
 */
namespace AcsCore.VapixMediaStreaming.Private
{
    internal static class MediaUrlParameters
    {
        /// <summary>
        /// Both builders send VideoViewIndex + 1, so a zero-based view index of 0 goes out as
        /// camera=1.
        /// </summary>
        internal static readonly string CameraParameter = "camera";

        /// <summary>
        /// The MJPEG builder sends req_fps instead for firmware generation 2.
        /// </summary>
        internal static readonly string FrameRateParameter = "fps";

        internal static readonly string ResolutionParameter = "resolution";

        internal static readonly string CompressionParameter = "compression";

        internal static readonly string RotationParameter = "rotation";

        internal static readonly string OverviewParameter = "overview";

        internal static readonly string VideoCodecParameter = "videocodec";

        internal static readonly string StreamProfileParameter = "streamprofile";

        /// <summary>
        /// GetVideoFormatString maps each VideoEncoding to one of these four codec values.
        /// </summary>
        internal static readonly string MjpegVideoCodec = "jpeg";

        internal static readonly string Mpeg4VideoCodec = "mpeg4";

        internal static readonly string H264VideoCodec = "h264";

        internal static readonly string H265VideoCodec = "h265";

        internal static readonly string VideoKeyFrameIntervalParameter = "videokeyframeinterval";

        // Audio settings
        internal static readonly string HasAudioParameter = "audio";

        // Analytics settings
        internal static readonly string AnalyticsParameter = "analytics";

        internal static readonly string BoundingBoxValue = "box";

        internal static readonly string PolygonValue = "polygon";

        // Overlay settings
        internal static readonly string ShowClockParameter = "clock";

        internal static readonly string ShowDateParameter = "date";

        internal static readonly string ShowTextParameter = "text";

        internal static readonly string ShowOverlayImageParameter = "overlayimage";

        /// <summary>
        /// Used for audio=0, video=0 and switched-off overlays.
        /// </summary>
        internal static readonly string DisabledValue = "0";

        internal static readonly string EnabledValue = "1";
    }
}
