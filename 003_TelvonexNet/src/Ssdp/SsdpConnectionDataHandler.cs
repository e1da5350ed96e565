namespace Telvonex.Net.Ssdp
{
    using System.Collections.Generic;

    /// <summary>
    /// The ways a device can be reached: the one its packet gave first, then any others.
    /// </summary>
    public class SsdpConnectionDataHandler
    {
        private readonly List<SsdpDeviceConnectionInfo> connections = new List<SsdpDeviceConnectionInfo>();

        public SsdpConnectionDataHandler(SsdpDeviceConnectionInfo primaryConnection)
        {
            connections.Add(primaryConnection);
        }

        public SsdpDeviceConnectionInfo PrimaryConnection => connections[0];

        public IEnumerable<SsdpDeviceConnectionInfo> Connections => connections;

        public void AddInfo(SsdpDeviceConnectionInfo connectionInfo)
        {
            connections.Add(connectionInfo);
        }
    }
}
