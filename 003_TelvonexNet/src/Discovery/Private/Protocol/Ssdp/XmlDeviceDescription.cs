/*
 * Holds the fields read from an SSDP device description. The constructor stores the manufacturer
 * and model URLs as strings, or empty strings when null, but keeps PresentationUrl as a Uri that
 * may be null. It replaces null service and extra-element lists with empty lists so callers can
 * enumerate them. CreateFromDocument delegates to DeviceXmlFileParser. EmptyDescription has empty
 * strings, null URIs and empty lists.
 */
namespace Telvonex.Net.Discovery.Private.Protocol.Ssdp
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    internal class XmlDeviceDescription
    {
        public XmlDeviceDescription(
            string deviceType,
            string friendlyName,
            string manufacturer,
            Uri manufacturerUrl,
            string modelDescription,
            string modelName,
            string modelNumber,
            Uri modelUrl,
            string serialNumber,
            IEnumerable<XElement> serviceList,
            Uri presentationUrl,
            string uniqueDeviceName,
            IEnumerable<XElement> extraDeviceFields)
        {
            this.DeviceType = deviceType;
            this.FriendlyName = friendlyName;
            this.Manufacturer = manufacturer;
            this.ManufacturerLink = manufacturerUrl != null ? manufacturerUrl.ToString() : string.Empty;
            this.ModelDescription = modelDescription;
            this.ModelName = modelName;
            this.ModelNumber = modelNumber;
            this.ModelLink = modelUrl != null ? modelUrl.ToString() : string.Empty;
            this.SerialNumber = serialNumber;
            // SsdpReceiver.IsValidDevice enumerates this list without a null check, so it must
            // never be null.
            this.ServiceList = serviceList ?? new List<XElement>();
            this.PresentationUrl = presentationUrl;
            this.UniqueDeviceName = uniqueDeviceName;
            this.ExtraDeviceElements = extraDeviceFields ?? new List<XElement>();
        }

        
        public string DeviceType { get; set; }

        public string FriendlyName { get; set; }

        public string Manufacturer { get; set; }

        public string ManufacturerLink { get; set; }

        public string ModelDescription { get; set; }

        public string ModelName { get; set; }

        public string ModelNumber { get; set; }

        public string ModelLink { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>
        /// The public setter can replace the list after construction and skip the null-to-empty
        /// rule.
        /// </summary>
        public IEnumerable<XElement> ServiceList { get; set; }

        /// <summary>
        /// Null when the element is missing, empty or not an absolute URL. SsdpReceiver then uses
        /// port 80.
        /// </summary>
        public Uri PresentationUrl { get; set; }
       
        public string UniqueDeviceName { get; set; }

        /// <summary>
        /// Holds every child of the Device element, including the standard ones also copied into
        /// named properties.
        /// </summary>
        public IEnumerable<XElement> ExtraDeviceElements { get; private set; } 

        public static XmlDeviceDescription CreateFromDocument(XDocument document)
        {
            return DeviceXmlFileParser.ParseDeviceDescription(document);
        }

        public static XmlDeviceDescription EmptyDescription()
        {
            // Its serial number is empty, so IsValidDevice rejects it.
            return new XmlDeviceDescription(string.Empty, string.Empty, string.Empty, null, string.Empty, string.Empty, string.Empty, null, string.Empty, null, null, string.Empty, null);    
        }
    }
}
