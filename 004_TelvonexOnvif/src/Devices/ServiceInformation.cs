/*
 * Holds the relative URLs of a device's media, analytics, device, events, imaging and PTZ
 * services, as produced from capabilities by CapabilitiesConverter; each is stored as given and
 * has only a getter, so it cannot change after construction.
 */
using System;

namespace Telvonex.Onvif.Devices
{
    internal class ServiceInformation
    {
        public ServiceInformation(Uri relativeMediaUrl, Uri relativeAnalyticsUrl, Uri relativeDeviceUrl, Uri relativeEventsUrl, Uri relativeImagingUrl, Uri relativePtzUrl)
        {
            RelativeMediaUrl = relativeMediaUrl;
            RelativeAnalyticsUrl = relativeAnalyticsUrl;
            RelativeDeviceUrl = relativeDeviceUrl;
            RelativeEventsUrl = relativeEventsUrl;
            RelativeImagingUrl = relativeImagingUrl;
            RelativePtzUrl = relativePtzUrl;
        }

        public Uri RelativeMediaUrl { get; }
        public Uri RelativeAnalyticsUrl { get; }
        public Uri RelativeDeviceUrl { get; }
        public Uri RelativeEventsUrl { get; }
        public Uri RelativeImagingUrl { get; }
        public Uri RelativePtzUrl { get; }
    }
}
