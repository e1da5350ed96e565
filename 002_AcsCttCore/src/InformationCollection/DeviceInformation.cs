/*
 * Carries the facts gathered about one tested device. They are set once in the constructor and
 * read-only afterwards. The compatibility report writes every public property of this class as its
 * own XML element by reflection, so adding, renaming or removing a property changes the report's
 * DeviceInformation section.
 */
namespace AcsCtt.Core.InformationCollection
{
    public class DeviceInformation
    {
        public string Manufacturer { get; }
        public string Model { get; }
        public string FirmwareVersion { get; }
        public string HardwareId { get; }
        public string MacAddress { get; }
        public string SerialNumber { get; }
        public DigestAuthenticationSupport DigestAuthenticationSupport { get; }
        public int VideoSourceCount { get; }
        /// <summary>
        /// In the XML report, the booleans appear as true or false and the count as a plain number.
        /// </summary>
        public bool HasMicrophone { get; }
        public bool HasSpeaker { get; }

        public DeviceInformation(string manufacturer, string model, string firmwareVersion, string hardwareId,
            string macAddress, string serialNumber, DigestAuthenticationSupport digestAuthenticationSupport,
            int videoSourceCount, bool hasMicrophone, bool hasSpeaker)
        {
            Manufacturer = manufacturer;
            Model = model;
            FirmwareVersion = firmwareVersion;
            HardwareId = hardwareId;
            MacAddress = macAddress;
            SerialNumber = serialNumber;
            DigestAuthenticationSupport = digestAuthenticationSupport;
            VideoSourceCount = videoSourceCount;
            HasMicrophone = hasMicrophone;
            HasSpeaker = hasSpeaker;
        }
    }
}
