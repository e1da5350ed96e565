using System.Collections.Generic;
using Telvonex.Onvif.Api;

namespace Server.DeviceHandling.NetworkSettings
{
    /// <summary>
    /// A device's network interfaces and default gateway, as the device reported them.
    /// </summary>
    public class NetworkSetting
    {
        public NetworkSetting(IReadOnlyList<NetworkInterface> networkInterfaces, NetworkGateway defaultGateway)
        {
            NetworkInterfaces = networkInterfaces;
            DefaultGateway = defaultGateway;
        }

        public IReadOnlyList<NetworkInterface> NetworkInterfaces { get; }

        public NetworkGateway DefaultGateway { get; }
    }
}
