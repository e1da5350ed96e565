namespace Telvonex.Net.Discovery.Private.Protocol
{
    using System;
    using System.Net.NetworkInformation;
    using System.Threading.Tasks;

    /// <summary>A receiver of one discovery protocol on one interface or address.</summary>
    internal interface IDiscoveryProtocol
    {
        event EventHandler<DiscoveredDeviceEventArgs> DeviceDiscovered;

        event EventHandler<DiscoveredDeviceEventArgs> DeviceLeftNetwork;

        /// <summary>Gets the local address the receiver listens on; null where it listens on a whole interface.</summary>
        UnicastIPAddressInformation IpAddress { get; }

        /// <summary>Starts listening; returns whether it could.</summary>
        bool Start();

        void Stop();

        /// <summary>Asks the devices on the network to announce themselves.</summary>
        Task RequestAnnouncementAsync();
    }
}
