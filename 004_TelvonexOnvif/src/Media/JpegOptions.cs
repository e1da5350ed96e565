/*
 * Immutable JPEG choices a device offers: encoding interval and frame rate ranges and the
 * available resolutions, each checked with Parameter.RequiresNotNull before assignment.
 */
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;

namespace Telvonex.Onvif.Media
{
    public class JpegOptions
    {
        public JpegOptions(
            IntRange encodingIntervalRange,
            IntRange frameRateRange,
            VideoResolution[] resolutionsAvailable)
        {
            Parameter.RequiresNotNull(encodingIntervalRange);
            Parameter.RequiresNotNull(frameRateRange);
            Parameter.RequiresNotNull(resolutionsAvailable);

            EncodingIntervalRange = encodingIntervalRange;
            FrameRateRange = frameRateRange;
            // The resolutions array is stored by reference, so an empty array is accepted and
            // changes the caller makes later stay visible.
            ResolutionsAvailable = resolutionsAvailable;
        }

        public IntRange EncodingIntervalRange { get; private set; }

        public IntRange FrameRateRange { get; private set; }

        public VideoResolution[] ResolutionsAvailable { get; private set; }
    }
}
