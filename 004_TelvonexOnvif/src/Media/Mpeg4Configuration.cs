/*
 * Immutable MPEG-4 encoder settings, GovLength and Mpeg4Profile, stored as passed with no
 * validation, in the same shape as H264Configuration.
 */
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;

namespace Telvonex.Onvif.Media
{
    public class Mpeg4Configuration
    {
        public Mpeg4Configuration(int govLength, Mpeg4Profile profile)
        {
            GovLength = govLength;
            Profile = profile;
        }

        public int GovLength { get; private set; }

        public Mpeg4Profile Profile { get; private set; }
    }
}
