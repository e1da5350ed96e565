/*
 * Resolves an address or host name to an IPHostEntry asynchronously.
 */
namespace Telvonex.Net
{
    using System.Net;
    using System.Threading.Tasks;

    public interface IHostNameResolver
    {
        Task<IPHostEntry> GetIPHostEntryAsync(string address);
    }
}
