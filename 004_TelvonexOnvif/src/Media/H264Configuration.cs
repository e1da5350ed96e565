/*
 * Immutable H.264 encoder settings that hold GovLength and Profile exactly as given, with no range
 * check on the length.
 */
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;

namespace Telvonex.Onvif.Media
{
    public class H264Configuration
    {
        public H264Configuration(int govLength, H264Profile profile)
        {
            GovLength = govLength;
            Profile = profile;
        }

        public int GovLength { get; private set; }

        public H264Profile Profile { get; private set; }
    }
}
