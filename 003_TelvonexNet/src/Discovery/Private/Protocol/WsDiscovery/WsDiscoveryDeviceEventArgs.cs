using System;
using System.ServiceModel.Discovery;

namespace Telvonex.Net.Discovery.Private.Protocol.WsDiscovery
{
    /// <summary>
    /// Event args containting a discovered WsDiscovery device.
    /// </summary>
    internal class WsDiscoveryDeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WsDiscoveryDeviceEventArgs"/> class.
        /// </summary>
        /// <param name="endpointDiscoveryMetadata">
        /// The discovered encpoint.
        /// </param>
        public WsDiscoveryDeviceEventArgs(EndpointDiscoveryMetadata endpointDiscoveryMetadata)
        {
            // The value is stored as given; a null value is not rejected.
            EndpointDiscoveryMetadata = endpointDiscoveryMetadata;
        }

        /// <summary>
        /// Gets the discovery endpoint.
        /// </summary>
        public EndpointDiscoveryMetadata EndpointDiscoveryMetadata { get; private set; }
    }
}
