namespace Server.Streaming.MediaStreamingClient
{
    /// <summary>
    /// What a media profile on a device is to stream: the video, and whether it takes an audio
    /// source and an audio encoder.
    /// </summary>
    public class MediaProfile
    {
        public MediaProfile(VideoProfile videoProfile, bool includeAudioSource, bool includeAudioEncoder)
        {
            VideoProfile = videoProfile;
            IncludeAudioSource = includeAudioSource;
            IncludeAudioEncoder = includeAudioEncoder;
        }

        public VideoProfile VideoProfile { get; }

        public bool IncludeAudioSource { get; }

        public bool IncludeAudioEncoder { get; }
    }
}
