/*
 * Typed token for a video source configuration. An explicit string cast builds a new instance, and
 * ToString renders token S as Video source configuration "S".
 */
using System.Globalization;

namespace Telvonex.Onvif.Media
{
    public class VideoSourceConfigurationId : OnvifEntityId
    {
        public VideoSourceConfigurationId(string token)
            : base(token)
        {
        }

        public static explicit operator VideoSourceConfigurationId(string token)
        {
            return new VideoSourceConfigurationId(token);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Video source configuration \"{0}\"", Token);
        }
    }
}
