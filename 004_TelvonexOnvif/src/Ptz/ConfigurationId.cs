/*
 * Holds the device's token for a PTZ configuration; because equality also compares the kind of id,
 * it never equals a node or preset id with the same token.
 */
using System.Globalization;

namespace Telvonex.Onvif.Ptz
{
    public class ConfigurationId : OnvifEntityId
    {
        public ConfigurationId(string token)
            : base(token)
        {
        }

        public static explicit operator ConfigurationId(string token)
        {
            return new ConfigurationId(token);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "PTZ configuration \"{0}\"", Token);
        }
    }
}
