namespace Server.Streaming.MediaStreamingClient
{
    public class AudioCapabilities
    {
        public AudioCapabilities(bool hasMicrophone, bool hasSpeaker)
        {
            HasMicrophone = hasMicrophone;
            HasSpeaker = hasSpeaker;
        }

        /// <summary>
        /// True when the device has an audio source.
        /// </summary>
        public bool HasMicrophone { get; }

        /// <summary>
        /// True when the device has an audio output.
        /// </summary>
        public bool HasSpeaker { get; }
    }
}
