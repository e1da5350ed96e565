namespace Telvonex.Net
{
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Interface for looking up the host of a hostname or ip address.
    /// </summary>
    public interface IDnsLookup
    {
        /// <summary>
        /// Gets the <see cref="IPAddress"/> for a <paramref name="hostName"/> .
        /// If the hostname cannot be resolved, an empty <see cref="IPAddress"/> is returned.
        /// </summary>
        Task<IPAddress> GetIpAddressAsync(string hostName, CancellationToken ct);
    }
}
