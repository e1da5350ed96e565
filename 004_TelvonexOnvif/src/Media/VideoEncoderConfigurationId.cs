/*
 * Typed token for a video encoder configuration. The explicit cast from string just calls the
 * constructor, and ToString renders token V as Video encoder configuration "V".
 */
using System.Globalization;

namespace Telvonex.Onvif.Media
{
    public class VideoEncoderConfigurationId : OnvifEntityId
    {
        public VideoEncoderConfigurationId(string token)
            : base(token)
        {
        }

        public static explicit operator VideoEncoderConfigurationId(string token)
        {
            return new VideoEncoderConfigurationId(token);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Video encoder configuration \"{0}\"", Token);
        }
    }
}
