namespace Telvonex.Vapix
{
    using System.Net;

    /// <summary>
    /// A device spoken to over VAPIX: where it is, how to log in and through which local interface.
    /// </summary>
    public class VapixDevice
    {
        public VapixDevice(string address, int port, NetworkCredential credentials, VapixSecurityMode securityMode, string networkInterfaceId)
        {
            Address = address;
            Port = port;
            Credentials = credentials;
            SecurityMode = securityMode;
            NetworkInterfaceId = networkInterfaceId;
        }

        public string Address { get; private set; }

        public int Port { get; private set; }

        public NetworkCredential Credentials { get; private set; }

        public VapixSecurityMode SecurityMode { get; private set; }

        public string NetworkInterfaceId { get; private set; }
    }
}
