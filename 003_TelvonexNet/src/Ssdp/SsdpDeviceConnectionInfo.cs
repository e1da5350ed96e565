namespace Telvonex.Net.Ssdp
{
    using System;
    using System.Net;

    /// <summary>
    /// How a device's packet reached this host and where its description is.
    /// </summary>
    public class SsdpDeviceConnectionInfo
    {
        public SsdpDeviceConnectionInfo(IPEndPoint remoteIPAddress, IPEndPoint localReceivingIPAddress, IPAddress subnetMask, Uri xmlDescriptionLocation, bool isExternalLocation, bool isDefaultLocation)
        {
            RemoteIPAddress = remoteIPAddress;
            LocalReceivingIPAddress = localReceivingIPAddress;
            SubnetMask = subnetMask;
            XmlDescriptionLocation = xmlDescriptionLocation;
            IsExternalLocation = isExternalLocation;
            IsDefaultLocation = isDefaultLocation;
        }

        public IPEndPoint RemoteIPAddress { get; private set; }

        public IPEndPoint LocalReceivingIPAddress { get; private set; }

        public IPAddress SubnetMask { get; private set; }

        /// <summary>Null for a packet not yet read as a device.</summary>
        public Uri XmlDescriptionLocation { get; private set; }

        /// <summary>True for the location a device gives for clients beyond a NAT.</summary>
        public bool IsExternalLocation { get; private set; }

        public bool IsDefaultLocation { get; private set; }
    }
}
