using System.Threading;
using System.Threading.Tasks;
using Telvonex.Onvif;
using Telvonex.Onvif.Media;

namespace Server.Streaming.MediaStreamingClient
{
    public interface IOnvifMediaUrlService
    {
        /// <summary>
        /// Asks the device where a profile streams: its RTSP URL and the HTTP URL that tunnels
        /// RTSP. ONVIF errors pass through to the caller.
        /// </summary>
        Task<MediaStreamUrls> GetMediaStreamUrlsAsync(OnvifDevice device, ProfileId profileId, CancellationToken ct);
    }
}
