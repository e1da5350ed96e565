using System;
using System.Globalization;
using System.Net;

namespace Telvonex.Onvif
{
    /// <summary>
    /// A device to talk to: its address, HTTP port, login and the network interface it is reached
    /// through. Two devices with the same values are equal, so a device keys caches by value.
    /// </summary>
    public class OnvifDevice : IEquatable<OnvifDevice>
    {
        public OnvifDevice(string address, int port, NetworkCredential credential, string interfaceId = null)
        {
            Address = address;
            Port = port;
            Credential = credential;
            InterfaceId = interfaceId;
        }

        public string Address { get; }

        public int Port { get; }

        public NetworkCredential Credential { get; }

        public string InterfaceId { get; }

        /// <summary>
        /// The root of the device's service URLs, e.g. http://192.168.0.90:80/.
        /// </summary>
        public Uri BaseUrl => new UriBuilder(Uri.UriSchemeHttp, Address, Port).Uri;

        public bool Equals(OnvifDevice other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            return string.Equals(Address, other.Address, StringComparison.OrdinalIgnoreCase)
                   && Port == other.Port
                   && string.Equals(InterfaceId, other.InterfaceId, StringComparison.Ordinal)
                   && string.Equals(Credential?.UserName, other.Credential?.UserName, StringComparison.Ordinal)
                   && string.Equals(Credential?.Password, other.Credential?.Password, StringComparison.Ordinal)
                   && string.Equals(Credential?.Domain, other.Credential?.Domain, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as OnvifDevice);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = StringComparer.OrdinalIgnoreCase.GetHashCode(Address ?? string.Empty);
                hashCode = (hashCode * 397) ^ Port;
                hashCode = (hashCode * 397) ^ (Credential?.UserName?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Device {0}:{1}", Address, Port);
        }
    }
}
