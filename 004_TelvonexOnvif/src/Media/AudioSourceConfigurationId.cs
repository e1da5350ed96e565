/*
 * Typed token for an audio source configuration. The explicit string cast only calls the
 * constructor, and ToString wraps the token in quotes after a fixed label.
 */
using System.Globalization;

namespace Telvonex.Onvif.Media
{
    public class AudioSourceConfigurationId : OnvifEntityId
    {
        public AudioSourceConfigurationId(string token)
            : base(token)
        {
        }

        public static explicit operator AudioSourceConfigurationId(string token)
        {
            return new AudioSourceConfigurationId(token);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Audio source configuration \"{0}\"", Token);
        }
    }
}
