using System.Net;

namespace Telvonex.Net.Discovery
{
    /// <summary>
    /// A device as one discovery protocol found it on one interface.
    /// </summary>
    public class DiscoveryDevice
    {
        public DiscoveryDevice(ApiMode apiMode, DiscoveryId discoveryId, string serialNumber, IPEndPoint endPoint, string interfaceId, string modelName)
        {
            ApiMode = apiMode;
            DiscoveryId = discoveryId;
            SerialNumber = serialNumber;
            Address = endPoint;
            InterfaceId = interfaceId;
            ModelName = modelName;
        }

        public ApiMode ApiMode { get; private set; }

        public DiscoveryId DiscoveryId { get; private set; }

        /// <summary>
        /// Null where the protocol does not tell it (WS-Discovery).
        /// </summary>
        public string SerialNumber { get; private set; }

        public IPEndPoint Address { get; private set; }

        public string InterfaceId { get; private set; }

        public string ModelName { get; set; }
    }
}
