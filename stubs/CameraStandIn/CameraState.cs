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

        public string PtzConfigurationToken { get; set; }

        /// <summary>
        /// A fixed profile (the camera's own) cannot be deleted.
        /// </summary>
        public bool Fixed { get; set; }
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

        // The camera's fixed parts: one video source, a microphone, a speaker and a PTZ node.
        public const string VideoSourceToken = "VideoSource_1";

        public const string VideoSourceConfigurationToken = "VideoSourceConfig_1";

        public const string AudioSourceToken = "AudioSource_1";

        public const string AudioSourceConfigurationToken = "AudioSourceConfig_1";

        /// <summary>
        /// The microphone's encoder: G.711 (mu-law), 8 kHz, mono.
        /// </summary>
        public const string AudioEncoderConfigurationToken = "AudioEncoderConfig_1";

        public const string AudioOutputToken = "AudioOutput_1";

        public const string PtzNodeToken = "PTZNode_1";

        public const string PtzConfigurationToken = "PTZConfig_1";

        static CameraState()
        {
            VideoEncoders["VideoEncoderConfig_1"] = new VideoEncoderState { Token = "VideoEncoderConfig_1", Encoding = "H264", Width = 1280, Height = 720, FrameRateLimit = 30, Quality = 5, GovLength = 32 };
            VideoEncoders["VideoEncoderConfig_2"] = new VideoEncoderState { Token = "VideoEncoderConfig_2", Encoding = "JPEG", Width = 640, Height = 480, FrameRateLimit = 15, Quality = 5 };
            Profiles["Profile_1"] = new MediaProfileState
            {
                Token = "Profile_1",
                Name = "Profile_1",
                Fixed = true,
                VideoSourceConfigurationToken = VideoSourceConfigurationToken,
                VideoEncoderConfigurationToken = "VideoEncoderConfig_1",
                AudioSourceConfigurationToken = AudioSourceConfigurationToken,
                AudioEncoderConfigurationToken = AudioEncoderConfigurationToken,
                PtzConfigurationToken = PtzConfigurationToken,
            };
        }
    }
}
