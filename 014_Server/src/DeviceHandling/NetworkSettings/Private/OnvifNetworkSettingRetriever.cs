/*
 * Asks a device for its network interfaces and, only when it reports at least one, for its default
 * gateway, and joins both into a NetworkSetting.
 */
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Onvif;
using Telvonex.Onvif.Devices;

namespace Server.DeviceHandling.NetworkSettings.Private
{
    internal class OnvifNetworkSettingRetriever : IOnvifNetworkSettingRetriever
    {
        private readonly IOnvifDeviceService deviceService;

        public OnvifNetworkSettingRetriever(IOnvifDeviceService deviceService)
        {
            this.deviceService = deviceService;
        }

        public async Task<NetworkSetting> GetNetworkSettingAsync(OnvifDevice device, CancellationToken ct)
        {
            var interfaces = await deviceService.GetNetworkInterfacesAsync(device, ct);
            // A null or empty interface list is logged as a warning and gives null, and the
            // gateway is then not asked for.
            if (interfaces.NetworkInterfaces == null || interfaces.NetworkInterfaces.Length == 0)
            {
                Log.Warn("{0} reports no network interface", device);
                return null;
            }

            var gateway = await deviceService.GetNetworkDefaultGatewayAsync(device, ct);
            return new NetworkSetting(interfaces.NetworkInterfaces, gateway);
        }
    }
}
