/*
 * Immutable record of an audio encoder configuration: its id, use count and encoding. The
 * constructor sets all three with no null or range checks.
 */
using System.Globalization;

namespace Telvonex.Onvif.Media
{
    public class AudioEncoderConfigurationInfo
    {
        public AudioEncoderConfigurationInfo(AudioEncoderConfigurationId id, int useCount, AudioEncoding audioEncoding)
        {
            Id = id;
            UseCount = useCount;
            AudioEncoding = audioEncoding;
        }

        public AudioEncoderConfigurationId Id { get; private set; }

        public int UseCount { get; private set; }

        public AudioEncoding AudioEncoding { get; private set; }

        public override string ToString()
        {
            // UseCount is left out, so the text is the id's own ToString, a comma, then the
            // encoding.
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}", Id, AudioEncoding);
        }
    }
}
