/*
 * Reduces a device's Capabilities reply to a ServiceInformation that holds, for each of six
 * services, only the path part of its advertised XAddr. Services the device omits stay null.
 * Keeping only the path lets OnvifUrlService rejoin it with the device's own base URL, so host and
 * port advertised by the device are not used.
 */
using System;
using Telvonex.Onvif.Api;

namespace Telvonex.Onvif.Devices.Private
{
    internal class CapabilitiesConverter
    {

        public static ServiceInformation ToServiceInformation(Capabilities deviceCapabilities)
        {
            Uri analyticsUrl = null;
            Uri eventsUrl = null;
            Uri mediaUrl = null;
            Uri ptzUrl = null;
            Uri imagingUrl = null;
            Uri deviceUrl = null;

            if (deviceCapabilities.Media != null)
            {
                mediaUrl = GetRelativeUrl(deviceCapabilities.Media.XAddr);
            }
            if (deviceCapabilities.Analytics != null)
            {
                analyticsUrl = GetRelativeUrl(deviceCapabilities.Analytics.XAddr);
            }
            if (deviceCapabilities.Device != null)
            {
                deviceUrl = GetRelativeUrl(deviceCapabilities.Device.XAddr);
            }
            if (deviceCapabilities.Events != null)
            {
                eventsUrl = GetRelativeUrl(deviceCapabilities.Events.XAddr);
            }
            if (deviceCapabilities.Imaging != null)
            {
                imagingUrl = GetRelativeUrl(deviceCapabilities.Imaging.XAddr);
            }
            if (deviceCapabilities.PTZ != null)
            {
                ptzUrl = GetRelativeUrl(deviceCapabilities.PTZ.XAddr);
            }

            // The constructor takes the arguments in the order media, analytics, device, events,
            // imaging, PTZ, which differs from the order of the locals above; keep the two
            // aligned.
            return new ServiceInformation(mediaUrl, analyticsUrl, deviceUrl, eventsUrl, imagingUrl, ptzUrl);
        }

        private static Uri GetRelativeUrl(string address)
        {
            // XAddr must be an absolute URI. A relative or malformed address makes the Uri
            // constructor throw.
            var url = new Uri(address);
            return new Uri(url.LocalPath, UriKind.Relative);
        }
    }
}
