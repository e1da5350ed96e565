/*
 * Resolves absolute URLs for a device's ONVIF services and caches each device's
 * ServiceInformation. The first request for a device asks IDeviceInformationService for its
 * relative service paths and stores them. Later requests join the device's base URL with the
 * stored path for the requested service. ClearUrlCache drops every entry, so the next request for
 * each device queries the device again.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.DependencyInjection;
using JetBrains.Annotations;

namespace Telvonex.Onvif.Devices.Private
{
    [SingleInstance]
    internal class OnvifUrlService : IOnvifUrlService
    {
        private readonly IDeviceInformationService deviceInformationService;
        /// <summary>
        /// Entries are keyed by OnvifDevice, so cache hits depend on how OnvifDevice implements
        /// equality.
        /// </summary>
        private readonly ConcurrentDictionary<OnvifDevice, ServiceInformation> serviceUrls = new ConcurrentDictionary<OnvifDevice, ServiceInformation>();

        public OnvifUrlService([NotNull] IDeviceInformationService deviceInformationService)
        {
            this.deviceInformationService = deviceInformationService;
        }

        public async Task<Uri> GetServiceUrlAsync(OnvifDevice device, ServiceType service, CancellationToken ct)
        {
            ServiceInformation serviceInformation = await GetServiceInformationAsync(device, ct);

            switch (service)
            {
                case ServiceType.Media:
                    return new Uri(device.BaseUrl, serviceInformation.RelativeMediaUrl);
                case ServiceType.Analytics:
                    return new Uri(device.BaseUrl, serviceInformation.RelativeAnalyticsUrl);
                case ServiceType.Device:
                    return new Uri(device.BaseUrl, serviceInformation.RelativeDeviceUrl);
                case ServiceType.Events:
                    return new Uri(device.BaseUrl, serviceInformation.RelativeEventsUrl);
                case ServiceType.Imaging:
                    return new Uri(device.BaseUrl, serviceInformation.RelativeImagingUrl);
                case ServiceType.Ptz:
                    return new Uri(device.BaseUrl, serviceInformation.RelativePtzUrl);
                default:
                    // Reached only for a ServiceType value not listed above.
                    throw Asserter.FailException("No such enum type in switch {0}", service);
            }
        }

        public void ClearUrlCache()
        {
            serviceUrls.Clear();
        }

        private async Task<ServiceInformation> GetServiceInformationAsync(OnvifDevice device, CancellationToken ct)
        {
            ServiceInformation serviceInformation;
            // There is no lock here, so two concurrent first requests for the same device may both
            // query it before either result is stored.
            if (!serviceUrls.TryGetValue(device, out serviceInformation))
            {
                // If this query throws or is cancelled, nothing is stored, and the next request
                // tries again.
                serviceInformation = await deviceInformationService.GetDeviceServiceInformationAsync(device, ct);
                if (!serviceUrls.TryAdd(device, serviceInformation))
                {
                    // Another caller stored the entry while this one was awaiting, so the stored
                    // value is taken and this one's result is discarded (or stored, if the cache
                    // was cleared meanwhile).
                    serviceInformation = serviceUrls.GetOrAdd(device, serviceInformation);
                }
            }
            return serviceInformation;
        }
    }
}
