namespace Telvonex.Net
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Interface for looking up the host of a hostname or ip address.
    /// </summary>
    public interface IReverseDnsLookup
    {
        /// <summary>
        /// Gets the hostname for a local ip address in asynchronous operation.
        /// If there is no hostname resolved, the string will be empty.
        /// ct is optional and means that the operation can be canceled by the caller.
        /// </summary>
        /// <param name="hostNameOrAddress">The address to be looked up.</param>
        Task<string> GetHostNameAsync(string hostNameOrAddress, CancellationToken ct = default(CancellationToken));
    }
}
