namespace Telvonex.Net.Ssdp
{
    using System.Collections.Generic;
    using System.Net.NetworkInformation;
    using System.Xml.Linq;

    public interface ISsdpServerFactory
    {
        /// <summary>
        /// A server for the device the description describes, on the given local addresses, with
        /// its description served on the web server port.
        /// </summary>
        ISsdpServer CreateServer(int webServerPort, IEnumerable<UnicastIPAddressInformation> addresses, string searchTarget, XDocument serverDescription);
    }
}
