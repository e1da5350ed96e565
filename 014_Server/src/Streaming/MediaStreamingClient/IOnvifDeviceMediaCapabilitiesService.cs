using System.Threading;
using System.Threading.Tasks;
using Telvonex.Onvif;

namespace Server.Streaming.MediaStreamingClient
{
    public interface IOnvifDeviceMediaCapabilitiesService
    {
        /// <summary>
        /// Asks the device for its encoders, their options and its audio, or, unless forceRefresh
        /// is set, returns what the device answered before. Throws ServerException when the device
        /// cannot tell.
        /// </summary>
        Task<MediaCapabilities> GetCapabilitiesAsync(OnvifDevice device, bool forceRefresh, CancellationToken cancellationToken);
    }
}
