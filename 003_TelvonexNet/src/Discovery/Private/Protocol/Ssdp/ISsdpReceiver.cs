/*
 * An SSDP discovery receiver whose announcement request can also be cancelled through a token.
 */
namespace Telvonex.Net.Discovery.Private.Protocol.Ssdp
{
    using System.Threading;
    using System.Threading.Tasks;

    internal interface ISsdpReceiver : IDiscoveryProtocol
    {
        Task RequestAnnouncementAsync(CancellationToken ct);
    }
}
