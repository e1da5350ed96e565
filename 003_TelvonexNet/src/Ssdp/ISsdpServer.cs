namespace Telvonex.Net.Ssdp
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Xml.Linq;

    /// <summary>
    /// Announces a device over SSDP, answers searches for it and serves its description.
    /// </summary>
    public interface ISsdpServer : IDisposable
    {
        void StartServer();

        void StopServer();

        void UpdateXmlDevice(XDocument device);

        void UpdateExternalConfiguration(IDictionary<IPAddress, IPEndPoint> configuration);
    }
}
