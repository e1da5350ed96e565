using System.Threading;
using System.Threading.Tasks;
using Telvonex.Onvif;

namespace Server.DeviceHandling.NetworkSettings
{
    /// <summary>
    /// Reads a device's network setting over ONVIF; ONVIF errors pass through to the caller.
    /// </summary>
    public interface IOnvifNetworkSettingRetriever
    {
        /// <summary>
        /// Returns null when the device reports no network interface.
        /// </summary>
        Task<NetworkSetting> GetNetworkSettingAsync(OnvifDevice device, CancellationToken ct);
    }
}
