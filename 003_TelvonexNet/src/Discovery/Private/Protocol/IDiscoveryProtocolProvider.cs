namespace Telvonex.Net.Discovery.Private.Protocol
{
    using System.Collections.Generic;

    /// <summary>Gives the receivers of the discovery protocols that are switched on.</summary>
    internal interface IDiscoveryProtocolProvider
    {
        IList<IDiscoveryProtocol> Provide(IEnumerable<NetworkInterfaceWithAddresses> networkInterfaces);
    }
}
