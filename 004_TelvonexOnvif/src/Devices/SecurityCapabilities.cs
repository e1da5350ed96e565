/*
 * Read-only holder for one flag, set at construction, telling whether the device supports digest
 * authentication.
 */
namespace Telvonex.Onvif.Devices
{
    public class SecurityCapabilities
    {
        public SecurityCapabilities(bool isDigestAuthenticationSupported)
        {
            IsDigestAuthenticationSupported = isDigestAuthenticationSupported;
        }

        public bool IsDigestAuthenticationSupported { get; }
    }
}
