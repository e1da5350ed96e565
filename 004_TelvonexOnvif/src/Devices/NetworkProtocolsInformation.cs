namespace Telvonex.Onvif.Devices
{
    /// <summary>
    /// Holds information about the network protocols supported in the camera
    /// </summary>
    public class NetworkProtocolsInformation
    {
        /// <summary>
        /// The supported protocols are kept as text, not as structured values.
        /// </summary>
        public NetworkProtocolsInformation(string networkProtocolsAsText)
        {
            NetworkProtocolsAsText = networkProtocolsAsText;
        }

        public string NetworkProtocolsAsText { get; }
    }
}
