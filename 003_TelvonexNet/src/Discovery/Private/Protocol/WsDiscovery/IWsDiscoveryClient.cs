using System;
using System.ServiceModel.Discovery;

namespace Telvonex.Net.Discovery.Private.Protocol.WsDiscovery
{
    /// <summary>
    /// Sends WS-Discovery probes and reports each device that answers.
    /// </summary>
    internal interface IWsDiscoveryClient
    {
        event EventHandler<WsDiscoveryDeviceEventArgs> ProgressChanged;

        void FindAsync(FindCriteria findCriteria, object userState);

        void CancelAsync(object userState);

        void Close();
    }
}
