/*
 * Asks an ONVIF device's media service for its video encoder configurations and each one's
 * options, and for whether it has audio sources and audio outputs, then combines the answers into
 * MediaCapabilities, cached per device. GetCapabilitiesAsync returns the cached entry unless
 * forceRefresh is set. Otherwise it asks for the encoders first, then the microphone, then the
 * speaker, one after another. It wraps an OnvifException from any of these calls in a
 * ServerException and stores only a complete result. Each audio check turns one kind of exception
 * into false, so a device without that audio part does not fail the whole call.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CA.Core.Text;
using Server.Common;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Telvonex.Onvif;
using Telvonex.Onvif.Media;

namespace Server.Streaming.MediaStreamingClient.Private
{
    /// <summary>
    /// One instance keeps what each device answered, so a later call without forceRefresh does not
    /// ask the device again.
    /// </summary>
    [SingleInstance]
    internal class OnvifDeviceMediaCapabilitiesService : IOnvifDeviceMediaCapabilitiesService
    {
        private readonly IOnvifMediaService mediaService;
        private readonly ConcurrentDictionary<OnvifDevice, MediaCapabilities> capabilitiesByDevice = new ConcurrentDictionary<OnvifDevice, MediaCapabilities>();

        public OnvifDeviceMediaCapabilitiesService(IOnvifMediaService mediaService)
        {
            this.mediaService = mediaService;
        }

        public async Task<MediaCapabilities> GetCapabilitiesAsync(OnvifDevice device, bool forceRefresh, CancellationToken cancellationToken)
        {
            MediaCapabilities capabilities;
            // A failed query is never stored, so a device that failed is asked again on its next
            // call even without forceRefresh.
            if (!forceRefresh && capabilitiesByDevice.TryGetValue(device, out capabilities))
            {
                return capabilities;
            }

            try
            {
                capabilities = new MediaCapabilities(
                    new VideoCapabilities(await GetVideoEncoderCapabilitiesAsync(device, cancellationToken)),
                    new AudioCapabilities(await HasMicrophoneAsync(device, cancellationToken), await HasSpeakerAsync(device, cancellationToken)));
            }
            catch (OnvifException exception)
            {
                throw new ServerException(Format.Text("Failed to get the media capabilities of {0}: {1}", device, exception.Message), exception);
            }

            // This overwrites any earlier entry; two calls for one device running together may
            // both ask it, and the one that finishes last wins.
            capabilitiesByDevice[device] = capabilities;
            return capabilities;
        }

        private async Task<IReadOnlyList<KeyValuePair<VideoEncoderInstanceId, VideoEncoderCapabilities>>> GetVideoEncoderCapabilitiesAsync(OnvifDevice device, CancellationToken ct)
        {
            var encoders = new List<KeyValuePair<VideoEncoderInstanceId, VideoEncoderCapabilities>>();
            // One options request per configuration, awaited in turn, so the list keeps the order
            // in which the device lists its configurations.
            foreach (var configuration in await mediaService.GetVideoEncoderConfigurationInfosAsync(device, ct))
            {
                var options = await mediaService.GetVideoEncoderOptionsAsync(device, configuration.Id, ct);
                encoders.Add(new KeyValuePair<VideoEncoderInstanceId, VideoEncoderCapabilities>(
                    new VideoEncoderInstanceId(configuration.Id, configuration.VideoEncoderConfiguration.Name),
                    new VideoEncoderCapabilities(options)));
            }

            return encoders;
        }

        /// <summary>
        /// A device without audio may refuse the question instead of answering with no sources.
        /// </summary>
        private async Task<bool> HasMicrophoneAsync(OnvifDevice device, CancellationToken ct)
        {
            try
            {
                // Any source gives true; an empty list gives false.
                return (await mediaService.GetAudioSourcesAsync(device, ct)).Any();
            }
            catch (AudioNotSupportedException exception)
            {
                Log.Debug(exception);
                return false;
            }
        }

        private async Task<bool> HasSpeakerAsync(OnvifDevice device, CancellationToken ct)
        {
            try
            {
                return (await mediaService.GetAudioOutputsAsync(device, ct)).Any();
            }
            catch (OnvifResponseException exception)
            {
                Log.Debug(exception);
                return false;
            }
        }
    }
}
