/*
 * Holds the MPEG-4 encoding capabilities: ranges for encoding interval, GOV length and frame rate,
 * plus the supported profiles and resolutions. The constructor sets each of these once, and they
 * are exposed as get-only properties.
 */
namespace Telvonex.Onvif.Media
{
	using Telvonex.Core;
	using Telvonex.Core.Contracts;

	public class Mpeg4Options
	{
		public Mpeg4Options(IntRange encodingIntervalRange,IntRange govLengthRange,IntRange frameRateRange,Mpeg4Profile[] mpeg4ProfilesSupported,VideoResolution[] resolutionsAvailable)
		{
			// All five arguments are checked before anything is assigned.
			Parameter.RequiresNotNull(encodingIntervalRange);
			Parameter.RequiresNotNull(frameRateRange);
			Parameter.RequiresNotNull(govLengthRange);
			Parameter.RequiresNotNull(mpeg4ProfilesSupported);
			Parameter.RequiresNotNull(resolutionsAvailable);
      
			this.EncodingIntervalRange = encodingIntervalRange;
			this.FrameRateRange = frameRateRange;
			this.GovLengthRange = govLengthRange;
			// The arrays are stored by reference, so later changes to their contents show through
			// these properties.
			this.Mpeg4ProfilesSupported = mpeg4ProfilesSupported;
			this.ResolutionsAvailable = resolutionsAvailable;
		}

		public VideoResolution[] ResolutionsAvailable { get; }

		public IntRange GovLengthRange { get; }

		public IntRange FrameRateRange { get; }

		public IntRange EncodingIntervalRange { get; }

		public Mpeg4Profile[] Mpeg4ProfilesSupported { get; }
	}
}
