/*
 * Manages media profiles on an ONVIF device: it checks whether a video encoding fits the given
 * media capabilities, creates a profile for one encoding with or without audio, and deletes a
 * profile by its id.
 */
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Onvif;
using Telvonex.Onvif.Media;
using Server.Streaming.MediaStreamingClient;
using VideoEncoding = Server.Streaming.MediaStreamingClient.VideoEncoding;

namespace AcsCtt.Core.Tests.Private.Streaming.MediaProfile
{
    internal interface IMediaProfileService
    {
        bool IsEncodingSupported(VideoEncoding encoding, MediaCapabilities capabilities);
        Task<MediaProfileInfo> CreateMediaProfileAsync(OnvifDevice device, VideoEncoding videoEncoding, bool includeAudio, MediaCapabilities capabilities, CancellationToken ct);
        Task DeleteMediaProfileAsync(OnvifDevice device, ProfileId profileId, CancellationToken ct);
    }
}
