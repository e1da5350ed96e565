/*
 * Holds identifying details of a device (manufacturer, model, firmware version, serial number,
 * hardware id), all supplied to the constructor and stored as given without checks.
 */
namespace Telvonex.Onvif.Devices
{
    public class DeviceInformation
    {
        public DeviceInformation(string manufacturer, string model, string firmwareVersion, string serialNumber, string hardwareId)
        {
            Manufacturer = manufacturer;
            Model = model;
            FirmwareVersion = firmwareVersion;
            SerialNumber = serialNumber;
            HardwareId = hardwareId;
        }

        /// <summary>
        /// The setters are private, so once constructed only this class itself could change these
        /// values.
        /// </summary>
        public string Manufacturer { get; private set; }
        public string Model { get; private set; }
        public string FirmwareVersion { get; private set; }
        public string SerialNumber { get; private set; }
        public string HardwareId { get; private set; }
    }
}
