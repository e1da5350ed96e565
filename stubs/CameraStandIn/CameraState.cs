// Part of the camera stand-in: what the camera was asked to set up (media profiles and their encoder
// settings), shared by its ONVIF answers and its streams.
using System.Collections.Concurrent;

namespace CameraStandIn
{
    internal sealed class MediaProfileState
    {
        public string Token { get; set; }

        public string Name { get; set; }

        public string VideoSourceConfigurationToken { get; set; }

        public string VideoEncoderConfigurationToken { get; set; }

        public string AudioSourceConfigurationToken { get; set; }

        public string AudioEncoderConfigurationToken { get; set; }
    }

    internal sealed class VideoEncoderState
    {
        public string Token { get; set; }

        /// <summary>
        /// ONVIF's name of the encoding: JPEG, MPEG4 or H264.
        /// </summary>
        public string Encoding { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int FrameRateLimit { get; set; }

        public float Quality { get; set; }

        public int GovLength { get; set; }
    }

    internal static class CameraState
    {
        public static readonly ConcurrentDictionary<string, MediaProfileState> Profiles = new ConcurrentDictionary<string, MediaProfileState>();

        public static readonly ConcurrentDictionary<string, VideoEncoderState> VideoEncoders = new ConcurrentDictionary<string, VideoEncoderState>();
    }
}
