/*
 * Holds the token of a stored PTZ preset; the explicit cast from string only wraps the text and
 * checks nothing, not even null.
 */
using System.Globalization;

namespace Telvonex.Onvif.Ptz
{
    public class PresetId : OnvifEntityId
    {
        public PresetId(string token)
            : base(token)
        {
        }

        public static explicit operator PresetId(string token)
        {
            return new PresetId(token);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "PTZ preset \"{0}\"", Token);
        }
    }
}
