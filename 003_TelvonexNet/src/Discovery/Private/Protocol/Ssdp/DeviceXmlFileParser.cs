/*
 * Turns an SSDP device description XML document into an XmlDeviceDescription. It looks for the
 * first Device element below the root and reads its known child elements. A missing or empty text
 * field becomes an empty string, and a missing, empty or non-absolute URL becomes null. A document
 * with no Device element yields the all-empty description.
 */
namespace Telvonex.Net.Discovery.Private.Protocol.Ssdp
{
    using System;
    using System.Linq;
    using System.Xml.Linq;

    internal static class DeviceXmlFileParser
    {
        public static XmlDeviceDescription ParseDeviceDescription(XDocument xmlDocument)
        {
            // Searching the descendants of descendants leaves out the root element itself, so a
            // Device element that is the root is not found. The first match in document order
            // below the root wins.
            var device = xmlDocument.Descendants().Descendants().Where(node => node.Name == Telvonex.Net.Ssdp.XmlNodeNames.Device).FirstOrDefault();

            if (device == null)
            {
                return XmlDeviceDescription.EmptyDescription();
            }

            // The list is null when there is no ServiceList element. XmlDeviceDescription then
            // replaces it with an empty list.
            var serviceList = device.Element(Telvonex.Net.Ssdp.XmlNodeNames.ServiceList)?.Elements();

            return new XmlDeviceDescription(
                TryGetStringValue(device.Element(Telvonex.Net.Ssdp.XmlNodeNames.DeviceType)),
                TryGetStringValue(device.Element(Telvonex.Net.Ssdp.XmlNodeNames.FriendlyName)),
                TryGetStringValue(device.Element(Telvonex.Net.Ssdp.XmlNodeNames.Manufacturer)),
                TryGetUriValue(device.Element(Telvonex.Net.Ssdp.XmlNodeNames.ManufacturerLink)),
                TryGetStringValue(device.Element(Telvonex.Net.Ssdp.XmlNodeNames.ModelDescription)),
                TryGetStringValue(device.Element(Telvonex.Net.Ssdp.XmlNodeNames.ModelName)),
                TryGetStringValue(device.Element(Telvonex.Net.Ssdp.XmlNodeNames.ModelNumber)),
                TryGetUriValue(device.Element(Telvonex.Net.Ssdp.XmlNodeNames.ModelLink)),
                TryGetStringValue(device.Element(Telvonex.Net.Ssdp.XmlNodeNames.SerialNumber)),
                serviceList,
                TryGetUriValue(device.Element(Telvonex.Net.Ssdp.XmlNodeNames.PresentationUrl)),
                TryGetStringValue(device.Element(Telvonex.Net.Ssdp.XmlNodeNames.UniqueDeviceName)),
                device.Elements());
        }

        private static string TryGetStringValue(XElement element)
        {
            if (element == null || string.IsNullOrEmpty(element.Value))
            {
                return string.Empty;
            }

            return element.Value;
        }

        private static Uri TryGetUriValue(XElement element)
        {
            if (element == null || string.IsNullOrEmpty(element.Value))
            {
                return null;
            }

            Uri value;
            bool succeeded = Uri.TryCreate(element.Value, UriKind.Absolute, out value);

            if (!succeeded)
            {
                return null;
            }
            
            return value;
        }
    }
}
