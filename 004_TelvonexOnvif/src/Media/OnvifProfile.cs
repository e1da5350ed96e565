/*
 * Aggregates what one media profile holds: its id, name, fixed flag, video source and video
 * encoder configurations, audio source configuration and audio encoder info. The constructor
 * copies every argument into a read-only property without checks, so any part may be null, for
 * example the audio parts. IsFixed is only stored here, and nothing in this type acts on it.
 */
namespace Telvonex.Onvif.Media
{
    public class OnvifProfile
    {
        public OnvifProfile(
            ProfileId profileId, string name, bool isFixed,
            VideoSourceConfiguration videoSource,
            VideoEncoderConfiguration videoEncoder,
            AudioSourceConfiguration audioSource,
            AudioEncoderConfigurationInfo audioEncoderInfo)
        {
            ProfileId = profileId;
            Name = name;
            IsFixed = isFixed;
            VideoSource = videoSource;
            VideoEncoder = videoEncoder;
            AudioSource = audioSource;
            AudioEncoderInfo = audioEncoderInfo;
        }

        public ProfileId ProfileId { get; private set; }

        public string Name { get; private set; }

        public bool IsFixed { get; private set; }

        public VideoSourceConfiguration VideoSource { get; private set; }

        public VideoEncoderConfiguration VideoEncoder { get; private set; }

        public AudioSourceConfiguration AudioSource { get; private set; }

        public AudioEncoderConfigurationInfo AudioEncoderInfo { get; private set; }
    }
}
