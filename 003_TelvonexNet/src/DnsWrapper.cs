/*
 * Passes a name straight to Dns.GetHostEntry so that HostNameResolver can resolve through
 * IDnsWrapper.
 */
using System.Net;

namespace Telvonex.Net
{
    internal class DnsWrapper : IDnsWrapper
    {
        public IPHostEntry GetHostEntry(string address)
        {
            return Dns.GetHostEntry(address);
        }
    }
}
