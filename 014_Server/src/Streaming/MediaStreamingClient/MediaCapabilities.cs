namespace Server.Streaming.MediaStreamingClient
{
    /// <summary>
    /// What a device's media service offers: its video encoders and its audio.
    /// </summary>
    public class MediaCapabilities
    {
        public MediaCapabilities(VideoCapabilities video, AudioCapabilities audio)
        {
            Video = video;
            Audio = audio;
        }

        public VideoCapabilities Video { get; }

        public AudioCapabilities Audio { get; }
    }
}
