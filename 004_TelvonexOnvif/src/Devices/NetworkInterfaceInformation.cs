using Telvonex.Onvif.Api;

namespace Telvonex.Onvif.Devices
{
    /// <summary>
    /// Holds information about the network interfaces configured in the camera
    /// </summary>
    public class NetworkInterfaceInformation
    {
        /// <summary>
        /// Keeps the generated protocol type as it is, not a library type.
        /// </summary>
        public NetworkInterfaceInformation(NetworkInterface[] networkInterfaces)
        {
            NetworkInterfaces = networkInterfaces;
        }

        public NetworkInterface[] NetworkInterfaces { get; }
    }
}
