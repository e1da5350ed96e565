/*
 * Resolves an address string through IDnsWrapper on a background task and falls back to the string
 * itself when it is an IP literal. A SocketException, or an entry with no addresses, still yields
 * an entry holding the parsed IP. A non-IP string that cannot be resolved gives null instead of an
 * exception.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

using Telvonex.Core.Logging;

namespace Telvonex.Net
{
    internal class HostNameResolver : IHostNameResolver
    {
        private readonly IDnsWrapper dnsWrapper;

        public HostNameResolver(IDnsWrapper dnsWrapper)
        {
            this.dnsWrapper = dnsWrapper;
        }

        public async Task<IPHostEntry> GetIPHostEntryAsync(string address)
        {
            IPHostEntry hostEntry = await ResolveHostNameAsync(address);
            if (hostEntry == null)
            {
                return null;
            }

            // A lookup that succeeded but returned no addresses is treated like a failure. The
            // string is used as the only address when it parses, and otherwise the result is null.
            if (!hostEntry.AddressList.Any())
            {
                IPAddress ipAddress;
                if (IPAddress.TryParse(address, out ipAddress))
                {
                    return new IPHostEntry { AddressList = new[] { ipAddress } };
                }

                return null;
            }

            return hostEntry;
        }

        private Task<IPHostEntry> ResolveHostNameAsync(string address)
        {
            // The blocking lookup runs inside TaskEx.Run, so the caller's thread is not held.
            // Exceptions other than SocketException fault the returned task.
            return
                TaskEx.Run<IPHostEntry>(
                    () =>
                        {
                            try
                            {
                                return dnsWrapper.GetHostEntry(address);
                            }
                            catch (SocketException e)
                            {
                                Log.Warn("Couldn't resolve host name. {0}", e.Message);
                                if (IsGivenAddressIp(address))
                                {
                                    // HostName is empty here, because no name was resolved for a
                                    // bare IP.
                                    return new IPHostEntry { HostName = string.Empty, AddressList = new[] { IPAddress.Parse(address) } };
                                }

                                return null;
                            }
                        });
        }

        private static bool IsGivenAddressIp(string address)
        {
            IPAddress ipAddress;
            return IPAddress.TryParse(address, out ipAddress);
        }
    }
}
