/*
 * Checks whether a device answers HTTP on its address and port by sending one GET with a
 * ten-second limit. Only a timeout makes it return false.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Onvif;

namespace AcsCtt.Core.InformationCollection.Private
{
    public class ConnectivityService : IConnectivityService
    {
        private static readonly TimeSpan ConnectivityTestTimeout = TimeSpan.FromSeconds(10);

        public async Task<bool> IsDeviceReachable(OnvifDevice device, CancellationToken ct)
        {
            var uri = $"http://{device.Address}:{device.Port}";
            Log.Debug($"Will verify connectivity to: {uri}");
            using (var client = new HttpClient { Timeout = ConnectivityTestTimeout })
            {
                try
                {
                    // The response is ignored, and GetAsync does not throw for error status codes,
                    // so even a 401 or 404 reply counts as reachable.
                    await client.GetAsync(uri, ct);
                }
                catch (WebException)
                {
                    // This is actually what we'd expect from a server that is reachable
                }
                catch (HttpRequestException)
                {
                    // This is actually what we'd expect from a server that is reachable
                }
                catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                {
                    // HttpClient reports its own timeout as a cancellation. The filter lets a
                    // cancellation requested by the caller propagate instead of being read as
                    // unreachable.
                    Log.Debug("Connection timed out");
                    return false;
                }
                return true;
            }
        }
    }
}
