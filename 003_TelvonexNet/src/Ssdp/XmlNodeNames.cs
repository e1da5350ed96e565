/*
 * Holds the qualified element names of a UPnP device description, each in the
 * urn:schemas-upnp-org:device-1-0 namespace. LINQ to XML queries such as
 * Descendants(UniqueDeviceName) match only elements in that namespace, so an element with the same
 * local name but no namespace is not found.
 */
namespace Telvonex.Net.Ssdp
{
    using System.Xml.Linq;

    /// <summary>
    /// Element names of a UPnP device description.
    /// </summary>
    public static class XmlNodeNames
    {
        public static readonly XNamespace DeviceNamespace = "urn:schemas-upnp-org:device-1-0";

        public static readonly XName Device = DeviceNamespace + "device";
        public static readonly XName DeviceType = DeviceNamespace + "deviceType";
        public static readonly XName FriendlyName = DeviceNamespace + "friendlyName";
        public static readonly XName Manufacturer = DeviceNamespace + "manufacturer";
        public static readonly XName ManufacturerLink = DeviceNamespace + "manufacturerURL";
        public static readonly XName ModelDescription = DeviceNamespace + "modelDescription";
        public static readonly XName ModelName = DeviceNamespace + "modelName";
        public static readonly XName ModelNumber = DeviceNamespace + "modelNumber";
        public static readonly XName ModelLink = DeviceNamespace + "modelURL";
        public static readonly XName SerialNumber = DeviceNamespace + "serialNumber";
        /// <summary>
        /// SsdpPacket reads the first element of this name from the server's description to build
        /// the USN.
        /// </summary>
        public static readonly XName UniqueDeviceName = DeviceNamespace + "UDN";
        public static readonly XName ServiceList = DeviceNamespace + "serviceList";
        public static readonly XName ServiceType = DeviceNamespace + "serviceType";
        public static readonly XName PresentationUrl = DeviceNamespace + "presentationURL";
    }
}
