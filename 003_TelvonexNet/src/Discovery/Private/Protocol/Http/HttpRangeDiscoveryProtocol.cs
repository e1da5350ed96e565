/*
 * Probes every address in a set of IP ranges over HTTP and reports each device that answers with a
 * serial number. SearchAsync starts one task per range, and each range starts one task per
 * address, so all probes run at once and are joined by Task.WhenAll. For each address the network
 * interface locator first supplies an interface id, and an unreachable address is dropped without
 * a report. The parameter request then goes through the shared throttler at medium priority. Each
 * result becomes an HttpDeviceResponse that is passed to partialResult as soon as that address
 * finishes, not at the end.
 */
namespace Telvonex.Net.Discovery.Private.Protocol.Http
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Core.Threading;
    using Telvonex.Net.NetworkInterfaceLocator;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Param;
    using Telvonex.Vapix.Parameters;

    internal class HttpRangeDiscoveryProtocol : IHttpRangeDiscoveryProtocol
    {
        private readonly IParamClient paramClient;
        private readonly IHttpThrottler httpThrottler;
        private readonly INetworkInterfaceLocator networkInterfaceLocator;

        public HttpRangeDiscoveryProtocol(
            IParamClient paramClient,
            IHttpThrottler httpThrottler,
            INetworkInterfaceLocator networkInterfaceLocator)
        {
            this.paramClient = paramClient;
            this.httpThrottler = httpThrottler;
            this.networkInterfaceLocator = networkInterfaceLocator;
        }

        /// <summary>
        /// Null arguments throw before any probe starts, and an empty range list completes at once.
        /// An exception not caught further down, such as a cancellation, faults the returned task
        /// only after every other probe has finished, because WhenAll waits for all of them.
        /// </summary>
        public async Task SearchAsync(
            HttpRangeSearchParameters rangeSearchParameters,
            IPartialResult<HttpDeviceResponse> partialResult,
            CancellationToken ct)
        {
            Parameter.RequiresNotNull(rangeSearchParameters, nameof(rangeSearchParameters));
            Parameter.RequiresNotNull(partialResult, nameof(partialResult));

            var tasks = new List<Task>();

            foreach (IPRange range in rangeSearchParameters.IPRanges)
            {
                tasks.Add(this.SearchRangeAsync(range, rangeSearchParameters.HttpPort, rangeSearchParameters.Credentials, rangeSearchParameters.ParameterNames, partialResult, ct));
            }

            await Task.WhenAll(tasks);
        }

        private async Task SearchRangeAsync(
            IPRange ipRange,
            int port,
            NetworkCredential credentials,
            IList<string> parameterNames,
            IPartialResult<HttpDeviceResponse> partialResult,
            CancellationToken ct)
        {
            var tasks = new List<Task>();
            // Every address in the range gets its own task immediately. A range of 254 addresses
            // starts 254 probes, and only the parameter request below is throttled, not the
            // interface lookup.
            foreach (var address in ipRange)
            {
                tasks.Add(this.SearchAddressAsync(address, port, credentials, parameterNames, partialResult, ct));
            }

            await Task.WhenAll(tasks);
        }

        private async Task SearchAddressAsync(
            IPAddress address,
            int port,
            NetworkCredential credentials,
            IList<string> parameterNames,
            IPartialResult<HttpDeviceResponse> partialResult,
            CancellationToken ct)
        {
            string interfaceId;
            try
            {
                // An unreachable device ends the probe silently. Other exceptions from the locator
                // are not caught here and fault the search.
                interfaceId = await this.networkInterfaceLocator.GetInterfaceIdAsync(ApiMode.Vapix, address.ToString(), port, ct);
            }
            catch (Telvonex.Net.NetworkInterfaceLocator.DeviceUnreachableException)
            {
                return;
            }

            // Every probed device uses Basic security and the interface id found above.
            var device = new VapixDevice(address.ToString(), port, credentials, VapixSecurityMode.Basic, interfaceId);
            var ipEndPoint = new IPEndPoint(address, port);
            var response = await this.TryGetParametersAsync(ipEndPoint, credentials, device, parameterNames, ct);

            // A null response means there was no serial number or a VapixException occurred, so
            // nothing is reported for this address.
            if (response != null)
            {
                partialResult.Report(response);
            }
        }

        /// <summary>
        /// Maps each outcome to a response or to null. A reply without a serial gives null. A reply
        /// with a serial but without Network.BootProto gives Unauthorized with no parameters, and a
        /// reply with both gives Ok with all parameters. Digest and credential failures give their
        /// own codes, using the serial carried by the exception or an empty string. Any other
        /// VapixException gives null. For example, serial "ab12" with BootProto present yields Ok
        /// and id "AB12".
        /// </summary>
        private async Task<HttpDeviceResponse> TryGetParametersAsync(
            IPEndPoint ipEndPoint,
            NetworkCredential credentials,
            VapixDevice vapixDevice,
            IList<string> parameterNames,
            CancellationToken ct)
        {
            try
            {
                var parameters = await this.GetParametersAsync(vapixDevice, parameterNames, ct);

                string serialNumber;
                if (parameters.TryGetValue(Properties.System.SerialNumber, out serialNumber))
                {
                    // Both the DiscoveryId and the reported serial use this uppercased form.
                    serialNumber = serialNumber.ToUpperInvariant();
                }
                else
                {
                    Log.Warn($"End point did not respond with a serial number: {ipEndPoint}");
                    return null;
                }

                var discoveryId = new DiscoveryId(serialNumber);

                return !parameters.ContainsKey(Network.BootProto) ? new HttpDeviceResponse(discoveryId, ipEndPoint, credentials, HttpResponseCode.Unauthorized, vapixDevice.NetworkInterfaceId, serialNumber, parameters: null) : new HttpDeviceResponse(discoveryId, ipEndPoint, credentials, HttpResponseCode.Ok, vapixDevice.NetworkInterfaceId, serialNumber, parameters);
            }
            catch (DigestNotSupportedException exception)
            {
                // The exception may carry no serial, and then the id is built from an empty
                // string.
                var serialNumber = exception.SerialNumber?.ToUpperInvariant() ?? string.Empty;
                return new HttpDeviceResponse(new DiscoveryId(serialNumber), ipEndPoint, credentials, HttpResponseCode.DigestNotSupported, vapixDevice.NetworkInterfaceId, serialNumber, parameters: null);
            }
            catch (InvalidCredentialsException exception)
            {
                var serialNumber = exception.SerialNumber?.ToUpperInvariant() ?? string.Empty;
                return new HttpDeviceResponse(new DiscoveryId(serialNumber), ipEndPoint, credentials, HttpResponseCode.Unauthorized, vapixDevice.NetworkInterfaceId, serialNumber, parameters: null);
            }
            catch (VapixException)
            {
                return null;
            }
        }

        /// <summary>
        /// The request runs as the Viewer user group inside the throttler. The returned collection
        /// is copied key by key into a new dictionary, so callers can use TryGetValue and
        /// ContainsKey on it.
        /// </summary>
        private async Task<IDictionary<string, string>> GetParametersAsync(VapixDevice vapixDevice, IList<string> parameterNames, CancellationToken ct)
        {
            var parameters = await this.httpThrottler.ThrottleAsync(() => this.paramClient.GetParametersAsync(vapixDevice, UserGroup.Viewer, parameterNames, ct), priority: TaskPriority.Medium);

            var dictionary = new Dictionary<string, string>();
            foreach (var parameter in parameters.AllKeys)
            {
                var value = parameters[parameter];
                dictionary.Add(parameter, value);
            }
            return dictionary;
        }
    }
}
