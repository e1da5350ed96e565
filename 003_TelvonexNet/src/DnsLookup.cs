/*
 * Resolves a host name to a single address. The name is looked up, and so is the local machine's
 * own name, and each address list passes through IPAddressValidator.FilterOutIPv6. If any resolved
 * address also belongs to the local machine, the loopback address is returned. Otherwise the first
 * resolved address is returned. A SocketException, an empty list and an unusable first entry each
 * end in a ResolveHostNameException, and other exceptions pass through.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using Telvonex.Core.Logging;
using Telvonex.Net;

namespace Telvonex.Net
{
    public class DnsLookup : IDnsLookup
    {
        public async Task<IPAddress> GetIpAddressAsync(string hostName, CancellationToken ct)
        {
            // A token that is already cancelled throws here, before any lookup starts.
            ct.ThrowIfCancellationRequested();

            IPHostEntry entry;
            IPHostEntry entryLocalhost;
            try
            {
                entry = await Dns.GetHostEntryAsync(hostName).WithCancellation(ct);
                entry.AddressList = IPAddressValidator.FilterOutIPv6(entry.AddressList).ToArray();

                entryLocalhost = Dns.GetHostEntry(Dns.GetHostName());
                entryLocalhost.AddressList = IPAddressValidator.FilterOutIPv6(entryLocalhost.AddressList).ToArray();
            }
            catch (SocketException e)
            {
                Log.Warn("Unable to look up hostname {0}: {1}", hostName, e);
                // The SocketException becomes the inner exception, so callers can catch one
                // exception type and still see the cause.
                throw new ResolveHostNameException("The provided hostname can not be resolved to an IP address.", e);
            }

            // The host's list being empty after filtering counts as unresolvable; an empty local
            // list only means that no address matches it below.
            if (entry.AddressList.Length == 0)
            {
                Log.Warn("List is empty");
                throw new ResolveHostNameException("The provided hostname can not be resolved to an IP address.");
            }

            foreach (var address in entryLocalhost.AddressList)
            {
                foreach (var compareAddress in entry.AddressList)
                {
                    if (address.Equals(compareAddress))
                    {
                        Log.Info("Found match returning local address");
                        return IPAddress.Loopback;
                    }
                }
            }

            if (entry.AddressList[0] == null || entry.AddressList[0].Equals(IPAddress.None))
            {
                Log.Info("Could not resolve address {0}", hostName);
                throw new ResolveHostNameException("The provided hostname can not be resolved to an IP address.");
            }

            Log.Info("Returning IP address " + entry.AddressList[0]);
            return entry.AddressList[0];
        }
    }
}
