using Telvonex.Onvif.Media;

namespace Server.Streaming.MediaStreamingClient
{
    /// <summary>
    /// One video encoder of a device: the encoder configuration that a media profile uses, with the
    /// name the device gave it.
    /// </summary>
    public class VideoEncoderInstanceId
    {
        public VideoEncoderInstanceId(VideoEncoderConfigurationId configurationId, string configurationName)
        {
            ConfigurationId = configurationId;
            ConfigurationName = configurationName;
        }

        public VideoEncoderConfigurationId ConfigurationId { get; }

        public string ConfigurationName { get; }

        public override string ToString()
        {
            return ConfigurationId.ToString();
        }
    }
}
