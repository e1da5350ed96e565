/*
 * Wraps the security capabilities reported for a device service in one read-only property.
 */
namespace Telvonex.Onvif.Devices
{
    public class DeviceServiceCapabilities
    {
        public DeviceServiceCapabilities(SecurityCapabilities securityCapabilities)
        {
            SecurityCapabilities = securityCapabilities;
        }

        public SecurityCapabilities SecurityCapabilities { get; }
    }
}
