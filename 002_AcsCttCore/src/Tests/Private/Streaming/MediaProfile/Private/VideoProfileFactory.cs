/*
 * Builds a VideoProfile from one encoder's capabilities: largest resolution, middle of the quality
 * range and the encoding's maximum frame rate.
 */
using System.Collections.Generic;
using System.Linq;
using Telvonex.Onvif;
using Server.Streaming.MediaStreamingClient;
using IntRange = Telvonex.Onvif.Media.IntRange;

namespace AcsCtt.Core.Tests.Private.Streaming.MediaProfile.Private
{
    internal class VideoProfileFactory : IVideoProfileFactory
    {
        public VideoProfile Create(VideoEncoding encoding, VideoEncoderInstanceId encoderId, VideoEncoderCapabilities capabilities)
        {
            // The encoding must be present here; MediaProfileService calls this only for encoders
            // it filtered by that key.
            VideoEncodingCapabilities encodingCap = capabilities.VideoEncodingCapabilities[encoding];

            return new VideoProfile(
                encoding,
                GetResolution(encodingCap.Resolutions),
                GetAverageQuality(capabilities.QualityRange),
                encodingCap.MaxFrameRate,
                encoderId);
        }

        private static int GetAverageQuality(IntRange qualityRange)
        {
            // Integer division truncates: a range of 0 to 5 gives 2.
            return (qualityRange.Min + qualityRange.Max) / 2;
        }

        private static IImageResolution GetResolution(IEnumerable<IImageResolution> resolutions)
        {
            // Largest pixel count comes first, and ties keep their list order because the sort is
            // stable; an empty list yields null.
            var chosenResolution = resolutions.OrderByDescending(imageResolution => imageResolution.GetTotalNumberPixels()).FirstOrDefault();
            if (chosenResolution == null)
            {
                throw new VideoProfileException("No resolution available");
            }
            return chosenResolution;
        }
    }
}
