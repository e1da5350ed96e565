using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Onvif;
using Telvonex.Onvif.Media;

namespace Server.Streaming.MediaStreamingClient
{
    /// <summary>
    /// Sets up media profiles on a device; ONVIF errors pass through to the caller.
    /// </summary>
    public interface IOnvifDeviceMediaProfileService
    {
        /// <summary>
        /// Gives a profile on the device set up as the media profile asks, with the given video
        /// source configuration: the first of the reusable profiles, or a new one when none is
        /// given.
        /// </summary>
        Task<ProfileId> ProvideProfileAsync(
            OnvifDevice device,
            MediaProfile mediaProfile,
            MediaCapabilities capabilities,
            VideoSourceConfigurationId videoSourceConfigurationId,
            IReadOnlyCollection<ProfileId> reusableProfiles,
            CancellationToken ct);

        Task DeleteProfileAsync(OnvifDevice device, ProfileId profileId, CancellationToken ct);
    }
}
