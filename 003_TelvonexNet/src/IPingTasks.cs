/*
 * Provides ping sends as tasks that return a PingReply, with one overload for an IPAddress and one
 * for a host name or address string. The buffer, options, token and state parameters are optional.
 */
namespace Telvonex.Net
{
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Threading;
    using System.Threading.Tasks;

    public interface IPingTasks
    {
        Task<PingReply> GetSendTaskAsync(IPAddress address, int timeout, byte[] buffer = null, PingOptions options = null, CancellationToken cancellationToken = new CancellationToken(), object state = null);
        Task<PingReply> GetSendTaskAsync(string hostNameOrAddress, int timeout, byte[] buffer = null, PingOptions options = null, CancellationToken cancellationToken = new CancellationToken(), object state = null);
    }
}
