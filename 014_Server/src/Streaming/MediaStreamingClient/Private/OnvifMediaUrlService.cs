/*
 * Asks the device for one profile's stream URL twice, first for RTSP over TCP and then for RTSP
 * tunnelled over HTTP, and returns both together.
 */
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Onvif;
using Telvonex.Onvif.Media;

namespace Server.Streaming.MediaStreamingClient.Private
{
    internal class OnvifMediaUrlService : IOnvifMediaUrlService
    {
        private readonly IOnvifMediaService mediaService;

        public OnvifMediaUrlService(IOnvifMediaService mediaService)
        {
            this.mediaService = mediaService;
        }

        public async Task<MediaStreamUrls> GetMediaStreamUrlsAsync(OnvifDevice device, ProfileId profileId, CancellationToken ct)
        {
            // These are two separate requests; a failure of either ends the call with no result.
            var rtspUrl = await mediaService.GetStreamUrlAsync(device, profileId, RtspTransport.Tcp, ct);
            var httpUrl = await mediaService.GetStreamUrlAsync(device, profileId, RtspTransport.Http, ct);
            return new MediaStreamUrls(rtspUrl, httpUrl);
        }
    }
}
