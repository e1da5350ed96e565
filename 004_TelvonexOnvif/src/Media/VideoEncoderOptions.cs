/*
 * Groups the H.264, JPEG and MPEG-4 option sets with one quality range that covers all of them.
 */
namespace Telvonex.Onvif.Media
{
	using Telvonex.Core;
	using Telvonex.Core.Contracts;

	public class VideoEncoderOptions
	{
		public VideoEncoderOptions(H264Options h264,JpegOptions jpeg,Mpeg4Options mpeg4,IntRange qualityRange)
		{
			// Only the quality range is checked, so any codec option set may be null.
			Parameter.RequiresNotNull(qualityRange);
      
			this.H264 = h264;
			this.Jpeg = jpeg;
			this.Mpeg4 = mpeg4;
			this.QualityRange = qualityRange;
		}


		public H264Options H264 { get; }

		public JpegOptions Jpeg { get; }

		public Mpeg4Options Mpeg4 { get; }

		public IntRange QualityRange { get; }

	}
}
