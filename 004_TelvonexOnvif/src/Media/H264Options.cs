/*
 * Immutable set of H.264 choices a device offers: ranges for encoding interval, frame rate and
 * GovLength, plus the supported profiles and resolutions. Every argument is checked with
 * Parameter.RequiresNotNull before any property is assigned.
 */
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;

namespace Telvonex.Onvif.Media
{
    public class H264Options
    {
        public H264Options(
            IntRange encodingIntervalRange,
            IntRange frameRateRange,
            IntRange govLengthRange,
            H264Profile[] h264ProfilesSupported,
            VideoResolution[] resolutionsAvailable)
        {
            Parameter.RequiresNotNull(encodingIntervalRange);
            Parameter.RequiresNotNull(frameRateRange);
            Parameter.RequiresNotNull(govLengthRange);
            Parameter.RequiresNotNull(h264ProfilesSupported);
            Parameter.RequiresNotNull(resolutionsAvailable);

            // The arrays are stored as the same references, not copies, so an empty array is kept
            // as is and later changes by the caller show through.
            EncodingIntervalRange = encodingIntervalRange;
            FrameRateRange = frameRateRange;
            GovLengthRange = govLengthRange;
            H264ProfilesSupported = h264ProfilesSupported;
            ResolutionsAvailable = resolutionsAvailable;
        }

        public IntRange EncodingIntervalRange { get; private set; }

        public IntRange FrameRateRange { get; private set; }

        public IntRange GovLengthRange { get; private set; }

        public H264Profile[] H264ProfilesSupported { get; private set; }

        public VideoResolution[] ResolutionsAvailable { get; private set; }
    }
}
