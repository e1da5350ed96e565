/*
 * Immutable link between an audio source configuration id and the audio source it applies to.
 */
using System.Globalization;

namespace Telvonex.Onvif.Media
{
    public class AudioSourceConfiguration
    {
        public AudioSourceConfiguration(AudioSourceConfigurationId id, AudioSourceId audioSource)
        {
            Id = id;
            AudioSource = audioSource;
        }

        public AudioSourceConfigurationId Id { get; private set; }

        public AudioSourceId AudioSource { get; private set; }

        public override string ToString()
        {
            // Gives, for example, Audio source configuration "C" for Audio source "S". A null
            // AudioSource is formatted as empty text.
            return string.Format(CultureInfo.InvariantCulture, "{0} for {1}", Id, AudioSource);
        }
    }
}
