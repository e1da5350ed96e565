/*
 * Typed token naming an audio source. The explicit cast from string builds a new instance each
 * time, and ToString adds a label.
 */
using System.Globalization;

namespace Telvonex.Onvif.Media
{
    public class AudioSourceId : OnvifEntityId
    {
        public AudioSourceId(string token)
            : base(token)
        {
        }

        public static explicit operator AudioSourceId(string token)
        {
            return new AudioSourceId(token);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Audio source \"{0}\"", Token);
        }
    }
}
