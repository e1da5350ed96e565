/*
 * Bundles the device, profile identifier, expected video encoder profile and audio flag that
 * describe one stream under test. StreamContentVerifier reads the encoding and resolution from
 * Profile to judge what the camera actually sends.
 */
using Telvonex.Core;
using Telvonex.Core.Contracts;
using Telvonex.Onvif;
using Telvonex.Onvif.Media;
using CA.Core.Text;

namespace AcsCtt.Core.Tests.Private.Streaming.MediaProfile
{
    using AcsCtt.Core.Tests.Private.Streaming.MediaProfile.Private;

    public class MediaProfileInfo
    {
        public MediaProfileInfo(OnvifDevice device, ProfileId profileId, VideoEncoderProfileInfo configuration, bool includeAudio)
        {
            this.Device = device;
            this.ProfileId = profileId;
            this.Profile = configuration;
            this.IncludeAudio = includeAudio;
        }

        /// <summary>
        /// The setters are private and IncludeAudio has only a getter, so the values set by the
        /// constructor cannot be changed from outside the class.
        /// </summary>
        public OnvifDevice Device { get; private set; }

        public ProfileId ProfileId { get; private set; }

        public VideoEncoderProfileInfo Profile { get; private set; }

        public bool IncludeAudio { get; }

        /// <summary>
        /// Yields "device, profileId" using each value's own text form, so log lines can name the
        /// stream.
        /// </summary>
        public override string ToString()
        {
            return Format.Text("{0}, {1}", this.Device, this.ProfileId);
        }
    }
}
