/*
 * Wraps the ONVIF Media service of a device. Each public operation builds a delegate that makes
 * one SOAP call on the generated Media proxy, asks onvifUrlService for the device's Media
 * endpoint, and hands both to onvif.CallAsync with the device credential and the cancellation
 * token. Raw proxy results are mapped to the program's own model types through Converter, and
 * stream URIs get a host filled in when the device leaves it empty. SOAP faults arrive as
 * OnvifResponseException; most operations pass them to ThrowIfSpecializedOnvifMediaError, which
 * reads the fault code chain and throws a more specific exception, and otherwise rethrows the
 * original. Audio source and encoder queries also turn a plain action-not-supported fault into
 * AudioNotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Onvif.Api;
using Telvonex.Onvif.Api.MediaServices;
using Telvonex.Onvif.Common.ServiceCommunication;
using Telvonex.Onvif.Devices;
using Telvonex.Onvif.Devices.Private;
using Capabilities4 = Telvonex.Onvif.Api.Capabilities4;
using Profile = Telvonex.Onvif.Api.Profile;
using Ptz = Telvonex.Onvif.Ptz;

namespace Telvonex.Onvif.Media.Private
{
    /// <summary>
    /// Holds no per-device state: the device, its credential and its endpoint are supplied or
    /// looked up on every call, so one instance serves any number of devices.
    /// </summary>
    internal class OnvifMediaService : IOnvifMediaService
    {
        /// <summary>
        /// Runs a delegate against a Media proxy bound to the given endpoint and credential; every
        /// SOAP request in this class goes through it.
        /// </summary>
        private readonly IOnvifService<Api.MediaServices.Media> onvif;
        /// <summary>
        /// Resolves a device's Media service endpoint; used only through GetServiceUrlAsync.
        /// </summary>
        private readonly IOnvifUrlService onvifUrlService;

        /// <summary>
        /// Stores both collaborators as given, without null checks, so a missing one shows up only
        /// at the first operation.
        /// </summary>
        public OnvifMediaService(IOnvifService<Api.MediaServices.Media> onvif, IOnvifUrlService onvifUrlService)
        {
            this.onvif = onvif;
            this.onvifUrlService = onvifUrlService;
        }

        // These Add-/RemoveXXX methods act upon persistent storage -
        // changes affect all new communications with the device. Therefore, use with caution:
        // if called with device which is shared among multiple ongoing Communications,
        // those communications might be effected also.
        public async Task AddAudioEncoderConfigurationAsync(OnvifDevice device, ProfileId profileId, AudioEncoderConfigurationId configurationId, CancellationToken ct)
        {
            // The try also covers the endpoint lookup, so an OnvifResponseException raised there
            // goes through the same fault mapping as one from the SOAP call.
            try
            {
                // Log.Debug sits inside the delegate, so the message is written when
                // onvif.CallAsync runs the delegate, not when the delegate is built.
                Action<Api.MediaServices.Media> func = service =>
                {
                    Log.Debug("AddAudioEncoderConfiguration {0}", device);
                    service.AddAudioEncoderConfiguration(profileId.Token, configurationId.Token);
                };
                // The endpoint is looked up again on each operation; nothing here binds a device
                // to a URL.
                Uri serviceUrl = await GetServiceUrlAsync(device, ct);
                await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
            }
            catch (OnvifResponseException ex)
            {
                // Throws NoProfileException, AudioNotSupportedException,
                // ActionNotSupportedException or MaxNumberOfProfilesReachedException when the
                // fault matches; if none matches it returns, and the bare throw below rethrows the
                // original exception with its stack trace intact.
                ThrowIfSpecializedOnvifMediaError(ex);
                throw;
            }
        }

        public async Task RemoveAudioEncoderConfigurationAsync(OnvifDevice device, ProfileId profileId, CancellationToken ct)
        {
            try
            {
                Action<Api.MediaServices.Media> func = service =>
                {
                    Log.Debug("RemoveAudioEncoderConfiguration {0}", device);
                    // Only the profile token is sent: an ONVIF profile holds at most one audio
                    // encoder configuration, so removing it needs no configuration token.
                    service.RemoveAudioEncoderConfiguration(profileId.Token);
                };
                Uri serviceUrl = await GetServiceUrlAsync(device, ct);
                await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
            }
            catch (OnvifResponseException ex)
            {
                ThrowIfSpecializedOnvifMediaError(ex);
                throw;
            }
        }

        public async Task AddAudioSourceConfigurationAsync(OnvifDevice device, ProfileId profileId, AudioSourceConfigurationId configurationId, CancellationToken ct)
        {
            try
            {
                Action<Api.MediaServices.Media> func = service =>
                {
                    Log.Debug("AddAudioSourceConfiguration {0}", device);
                    // Sends the same SOAP request as AddAudioSourceToProfileAsync further down;
                    // the two differ only in their log text.
                    service.AddAudioSourceConfiguration(profileId.Token, configurationId.Token);
                };
                Uri serviceUrl = await GetServiceUrlAsync(device, ct);
                await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
            }
            catch (OnvifResponseException ex)
            {
                ThrowIfSpecializedOnvifMediaError(ex);
                throw;
            }
        }

        public async Task RemoveAudioSourceConfigurationAsync(OnvifDevice device, ProfileId profileId, CancellationToken ct)
        {
            try
            {
                Action<Api.MediaServices.Media> func = service =>
                {
                    Log.Debug("RemoveAudioSourceConfiguration {0}", device);
                    // Like the encoder removal above, this clears whatever audio source
                    // configuration the profile holds, identified by the profile token alone.
                    service.RemoveAudioSourceConfiguration(profileId.Token);
                };
                Uri serviceUrl = await GetServiceUrlAsync(device, ct);
                await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
            }
            catch (OnvifResponseException ex)
            {
                ThrowIfSpecializedOnvifMediaError(ex);
                throw;
            }
        }

        public async Task<IEnumerable<AudioEncoderConfigurationInfo>> GetCompatibleAudioEncoderConfigurationsAsync(OnvifDevice device, ProfileId profileId, CancellationToken ct)
        {
            try
            {
                Func<Api.MediaServices.Media, GetCompatibleAudioEncoderConfigurationsResponse> func = service =>
                {
                    Log.Debug("GetCompatibleAudioEncoderConfigurations {0}", device);
                    // The request carries only the profile token; the device answers with the
                    // audio encoder configurations that may be added to that profile.
                    return service.GetCompatibleAudioEncoderConfigurations(new Api.MediaServices.GetCompatibleAudioEncoderConfigurationsRequest(profileId.Token));
                };
                var serviceUrl = await GetServiceUrlAsync(device, ct);
                var response = await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
                // Each proxy configuration is mapped to AudioEncoderConfigurationInfo by
                // Converter.ToInfo.
                return response.Configurations.Convert(Converter.ToInfo);
            }
            catch (OnvifResponseException ex)
            {
                // Nested handler: the general mapping runs first, and if it yields a plain
                // ActionNotSupportedException, that is replaced by AudioNotSupportedException.
                // Callers of audio queries thus see one exception type whether the device reports
                // AudioNotSupported or plain ActionNotSupported. Other specialized exceptions pass
                // through untouched, and if nothing matched, the outer throw rethrows the fault.
                try
                {
                    ThrowIfSpecializedOnvifMediaError(ex);
                }
                catch (ActionNotSupportedException)
                {
                    // Wraps ex, the original fault, rather than the intermediate
                    // ActionNotSupportedException, so the device's fault details reach the caller
                    // one level down.
                    throw new AudioNotSupportedException(ex);
                }

                throw;
            }
        }

        public async Task<IEnumerable<AudioSourceConfiguration>> GetCompatibleAudioSourceConfigurationsAsync(OnvifDevice device, ProfileId profileId,
            CancellationToken ct)
        {
            try
            {
                Func<Api.MediaServices.Media, GetCompatibleAudioSourceConfigurationsResponse> func = service =>
                {
                    Log.Debug("GetCompatibleAudioSourceConfigurations {0}", device);
                    return service.GetCompatibleAudioSourceConfigurations(new GetCompatibleAudioSourceConfigurationsRequest(profileId.Token));
                };
                var serviceUrl = await GetServiceUrlAsync(device, ct);
                var response = await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
                return response.Configurations.Convert(Converter.ToAudioSourceConfiguration);
            }
            catch (OnvifResponseException ex)
            {
                // Same audio remapping as in GetCompatibleAudioEncoderConfigurationsAsync.
                try
                {
                    ThrowIfSpecializedOnvifMediaError(ex);
                }
                catch (ActionNotSupportedException)
                {
                    throw new AudioNotSupportedException(ex);
                }

                throw;
            }
        }

        public async Task<IReadOnlyList<VideoSourceConfiguration>> GetCompatibleVideoSourceConfigurationsAsync(OnvifDevice device, ProfileId profileId,
            CancellationToken ct)
        {
            try
            {
                Func<Api.MediaServices.Media, GetCompatibleVideoSourceConfigurationsResponse> func = service =>
                {
                    Log.Debug("GetCompatibleVideoSourceConfigurations {0}", device);
                    return service.GetCompatibleVideoSourceConfigurations(new GetCompatibleVideoSourceConfigurationsRequest(profileId.Token));
                };
                Uri serviceUrl = await GetServiceUrlAsync(device, ct);
                var response = await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
                // ToList converts every item before the method returns, so the caller gets a fixed
                // list and any Converter error is raised here rather than during later
                // enumeration.
                return response.Configurations.Select(Converter.ToVideoSourceConfiguration).ToList();
            }
            catch (OnvifResponseException ex)
            {
                // No audio remapping for video: a plain ActionNotSupported fault reaches the
                // caller as ActionNotSupportedException.
                ThrowIfSpecializedOnvifMediaError(ex);
                throw;
            }
        }

        public async Task<IReadOnlyList<VideoEncoderConfigurationInfo>> GetCompatibleVideoEncoderConfigurationsAsync(OnvifDevice device, ProfileId profileId, CancellationToken ct)
        {
            try
            {
                Func<Api.MediaServices.Media, Api.MediaServices.GetCompatibleVideoEncoderConfigurationsResponse> func = service =>
                {
                    Log.Debug("GetCompatibleVideoEncoderConfigurations {0}", device);
                    return service.GetCompatibleVideoEncoderConfigurations(new Api.MediaServices.GetCompatibleVideoEncoderConfigurationsRequest(profileId.Token));
                };
                Uri serviceUrl = await GetServiceUrlAsync(device, ct);
                var response = await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
                // Same Converter.ToInfo name as for audio, resolved by overload to the video
                // encoder configuration type.
                return response.Configurations.Select(Converter.ToInfo).ToList();
            }
            catch (OnvifResponseException ex)
            {
                ThrowIfSpecializedOnvifMediaError(ex);
                throw;
            }
        }

        /// <summary>
        /// Has no fault handling, so any device fault reaches the caller as the raw
        /// OnvifResponseException, unlike most operations here.
        /// </summary>
        public async Task<IReadOnlyList<VideoSourceId>> GetVideoSourcesAsync(OnvifDevice device, CancellationToken ct)
        {
            Func<Api.MediaServices.Media, GetVideoSourcesResponse> func = service =>
            {
                Log.Debug("GetVideoSources {0}", device);
                return service.GetVideoSources(new GetVideoSourcesRequest());
            };
            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            var response = await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
            // Each proxy video source is reduced to a VideoSourceId by Converter.ToVideoSource.
            return response.VideoSources.Select(Converter.ToVideoSource).ToList();
        }

        /// <summary>
        /// Lists every video source configuration on the device, not just those of one profile;
        /// faults are not mapped.
        /// </summary>
        public async Task<IReadOnlyList<VideoSourceConfiguration>> GetVideoSourceConfigurationsAsync(OnvifDevice device, CancellationToken ct)
        {
            Func<Api.MediaServices.Media, GetVideoSourceConfigurationsResponse> func = service =>
            {
                Log.Debug("GetVideoSourceConfigurations {0}", device);
                return service.GetVideoSourceConfigurations(new GetVideoSourceConfigurationsRequest());
            };
            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            var response = await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
            return response.Configurations.Select(Converter.ToVideoSourceConfiguration).ToList();
        }

        /// <summary>
        /// The same two-step audio mapping is used here, so a device without audio inputs surfaces
        /// as AudioNotSupportedException.
        /// </summary>
        public async Task<IReadOnlyList<AudioSourceId>> GetAudioSourcesAsync(OnvifDevice device, CancellationToken ct)
        {
            try
            {
                Func<Api.MediaServices.Media, GetAudioSourcesResponse> func = service =>
                {
                    Log.Debug("GetAudioSources {0}", device);
                    return service.GetAudioSources(new GetAudioSourcesRequest());
                };
                Uri serviceUrl = await GetServiceUrlAsync(device, ct);
                var response = await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
                return response.AudioSources.Select(Converter.ToAudioSource).ToList();
            }
            catch (OnvifResponseException ex)
            {
                try
                {
                    ThrowIfSpecializedOnvifMediaError(ex);
                }
                catch (ActionNotSupportedException)
                {
                    throw new AudioNotSupportedException(ex);
                }

                throw;
            }
        }

        /// <summary>
        /// Returns IEnumerable through Converter's Convert helper rather than a list built by
        /// Select and ToList as the video listings do.
        /// </summary>
        public async Task<IEnumerable<AudioSourceConfiguration>> GetAudioSourceConfigurationsAsync(OnvifDevice device, CancellationToken ct)
        {
            try
            {
                Func<Api.MediaServices.Media, GetAudioSourceConfigurationsResponse> func = service =>
                {
                    Log.Debug("GetAudioSourceConfigurations {0}", device);
                    return service.GetAudioSourceConfigurations(new GetAudioSourceConfigurationsRequest());
                };
                Uri serviceUrl = await GetServiceUrlAsync(device, ct);
                var response = await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
                return response.Configurations.Convert(Converter.ToAudioSourceConfiguration);
            }
            catch (OnvifResponseException ex)
            {
                try
                {
                    ThrowIfSpecializedOnvifMediaError(ex);
                }
                catch (ActionNotSupportedException)
                {
                    throw new AudioNotSupportedException(ex);
                }

                throw;
            }
        }

        /// <summary>
        /// Audio outputs get only the general mapping, not the
        /// ActionNotSupported-to-AudioNotSupported conversion used by the audio source and encoder
        /// queries.
        /// </summary>
        public async Task<IReadOnlyList<AudioOutputId>> GetAudioOutputsAsync(OnvifDevice device, CancellationToken ct)
        {
            try
            {
                Func<Api.MediaServices.Media, GetAudioOutputsResponse> func = service =>
                {
                    Log.Debug("GetAudioOutputs {0}", device);
                    return service.GetAudioOutputs(new GetAudioOutputsRequest());
                };
                Uri serviceUrl = await GetServiceUrlAsync(device, ct);
                var response = await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
                // Each proxy audio output is mapped to AudioOutputId by Converter.ToAudioOutputId.
                return response.AudioOutputs.Select(Converter.ToAudioOutputId).ToList();
            }
            catch (OnvifResponseException ex)
            {
                ThrowIfSpecializedOnvifMediaError(ex);
                throw;
            }
        }

        /// <summary>
        /// Passes a null id, so the request goes out without a configuration token.
        /// </summary>
        public async Task<VideoEncoderOptions> GetVideoEncoderOptionsAsync(OnvifDevice device, CancellationToken ct)
        {
            return await InternalGetVideoEncoderOptionsAsync(device, null, ct);
        }

        /// <summary>
        /// Same request, narrowed to the options of one encoder configuration.
        /// </summary>
        public async Task<VideoEncoderOptions> GetVideoEncoderOptionsAsync(OnvifDevice device, VideoEncoderConfigurationId configurationId, CancellationToken ct)
        {
            return await InternalGetVideoEncoderOptionsAsync(device, configurationId, ct);
        }

        /// <summary>
        /// Uses the audio remapping, like the other audio source and encoder queries.
        /// </summary>
        public async Task<IReadOnlyList<AudioEncoderConfigurationInfo>> GetAudioEncoderConfigurationInfosAsync(OnvifDevice device, CancellationToken ct)
        {
            try
            {
                Func<Api.MediaServices.Media, GetAudioEncoderConfigurationsResponse> func = service =>
                {
                    Log.Debug("GetAudioEncoderConfigurations {0}", device);
                    return service.GetAudioEncoderConfigurations(new GetAudioEncoderConfigurationsRequest());
                };
                Uri serviceUrl = await GetServiceUrlAsync(device, ct);
                var response = await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
                return response.Configurations.Select(Converter.ToInfo).ToList();
            }
            catch (OnvifResponseException ex)
            {
                try
                {
                    ThrowIfSpecializedOnvifMediaError(ex);
                }
                catch (ActionNotSupportedException)
                {
                    throw new AudioNotSupportedException(ex);
                }

                throw;
            }
        }

        /// <summary>
        /// No fault mapping; raw OnvifResponseException reaches the caller.
        /// </summary>
        public async Task<IReadOnlyList<VideoEncoderConfigurationInfo>> GetVideoEncoderConfigurationInfosAsync(OnvifDevice device, CancellationToken ct)
        {
            Func<Api.MediaServices.Media, GetVideoEncoderConfigurationsResponse> func = service =>
            {
                Log.Debug("GetVideoEncoderConfigurations {0}", device);
                return service.GetVideoEncoderConfigurations(new GetVideoEncoderConfigurationsRequest());
            };
            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            var response = await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
            return response.Configurations.Select(Converter.ToInfo).ToList();
        }

        public async Task SetVideoEncoderConfigurationAsync(OnvifDevice device, VideoEncoderConfigurationId id, VideoEncoderConfiguration configuration, CancellationToken ct)
        {
            // The converted object holds only what Converter maps from the caller's model; the
            // steps below fill in fields it leaves out from the device's current copy.
            Api.VideoEncoderConfiguration encoderConfiguration = Converter.ToApiVideoEncoderConfiguration(id, configuration);
            // Extra round trip: reads the configuration with the same token back from the device,
            // so this method costs two Media calls and two endpoint lookups, and fails before
            // writing anything if the read fails.
            var originalConfiguration = await InternalGetVideoEncoderConfigurationAsync(device, id, ct);
            // Keeps the device's session timeout instead of whatever the converted object holds.
            encoderConfiguration.SessionTimeout = originalConfiguration.SessionTimeout;
            // Copy original Multicast configuration, because above Converter.ToApiVideoEncoderConfiguration(...) does not support Multicast configuration.
            encoderConfiguration.Multicast = originalConfiguration.Multicast;
            // Multicast is the object just read from the device, so this switches multicast
            // auto-start off in what is written back, whatever the device had before.
            encoderConfiguration.Multicast.AutoStart = false;
            Action<Api.MediaServices.Media> func = service =>
            {
                Log.Debug("SetVideoEncoderConfiguration {0}, {1}", device, id);
                // The true argument is ONVIF's ForcePersistence flag: the change is stored on the
                // device and applies to all later communications, the same caution as for the Add
                // and Remove methods above. No fault mapping wraps this method.
                service.SetVideoEncoderConfiguration(encoderConfiguration, true);
            };
            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
        }

        public async Task<OnvifProfile> GetProfileAsync(OnvifDevice device, ProfileId profileId, CancellationToken ct)
        {
            try
            {
                Func<Api.MediaServices.Media, Profile> func = service =>
                {
                    Log.Debug("GetProfile {0}", device);
                    // ONVIF answers an unknown token with the Sender/InvalidArgVal/NoProfile
                    // fault, which the catch turns into NoProfileException.
                    return service.GetProfile(profileId.Token);
                };
                Uri serviceUrl = await GetServiceUrlAsync(device, ct);
                var apiProfile = await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
                return Converter.ToProfile(apiProfile);
            }
            catch (OnvifResponseException ex)
            {
                ThrowIfSpecializedOnvifMediaError(ex);
                throw;
            }
        }

        public async Task<IReadOnlyList<OnvifProfile>> GetProfilesAsync(OnvifDevice device, CancellationToken ct)
        {
            Func<Api.MediaServices.Media, GetProfilesResponse> func = service =>
            {
                Log.Debug("GetProfiles {0}", device);
                return service.GetProfiles(new GetProfilesRequest());
            };
            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            var response = await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
            // Each proxy profile is converted by Converter.ToProfile; faults are not mapped in
            // this listing.
            return response.Profiles.Select(Converter.ToProfile).ToList();
        }

        public async Task CreateProfileAsync(OnvifDevice device, ProfileId profileId, CancellationToken ct)
        {
            try
            {
                Action<Api.MediaServices.Media> func = service =>
                {
                    Log.Debug("CreateProfile {0}, {1}", device, profileId);
                    // The token is passed as both the profile name and the requested token, so the
                    // new profile's name equals its token. A device with no room for more profiles
                    // answers with the Action/MaxNVTProfiles fault, mapped to
                    // MaxNumberOfProfilesReachedException.
                    service.CreateProfile(profileId.Token, profileId.Token);
                };
                Uri serviceUrl = await GetServiceUrlAsync(device, ct);
                await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
            }
            catch (OnvifResponseException ex)
            {
                ThrowIfSpecializedOnvifMediaError(ex);
                throw;
            }
        }

        public async Task DeleteProfileAsync(OnvifDevice device, ProfileId profileId, CancellationToken ct)
        {
            try
            {
                Action<Api.MediaServices.Media> func = service =>
                {
                    Log.Debug("DeleteProfile {0}, {1}", device, profileId);
                    // Removal is persistent on the device; an unknown token comes back as the
                    // NoProfile fault and is mapped to NoProfileException.
                    service.DeleteProfile(profileId.Token);
                };
                Uri serviceUrl = await GetServiceUrlAsync(device, ct);
                await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
            }
            catch (OnvifResponseException ex)
            {
                ThrowIfSpecializedOnvifMediaError(ex);
                throw;
            }
        }

        public async Task AddVideoSourceConfigurationToProfileAsync(OnvifDevice device, ProfileId profileId, VideoSourceConfigurationId videoSourceConfigurationId, CancellationToken ct)
        {
            try
            {
                Action<Api.MediaServices.Media> func = service =>
                {
                    Log.Debug("AddVideoSourceConfiguration {0}, {1}, {2}", device, profileId, videoSourceConfigurationId.Token);
                    // Attaches an existing video source configuration to the profile; both must
                    // already exist on the device.
                    service.AddVideoSourceConfiguration(profileId.Token, videoSourceConfigurationId.Token);
                };
                Uri serviceUrl = await GetServiceUrlAsync(device, ct);
                await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
            }
            catch (OnvifResponseException ex)
            {
                ThrowIfSpecializedOnvifMediaError(ex);
                throw;
            }
        }

        public async Task AddAudioSourceToProfileAsync(OnvifDevice device, ProfileId profileId, AudioSourceConfigurationId audioSource, CancellationToken ct)
        {
            try
            {
                Action<Api.MediaServices.Media> func = service =>
                {
                    Log.Debug("AddAudioSourceConfiguration {0}, {1}, {2}", device, profileId, audioSource.Token);
                    // Same SOAP request as AddAudioSourceConfigurationAsync above; only the log
                    // text differs. No audio remapping is applied here.
                    service.AddAudioSourceConfiguration(profileId.Token, audioSource.Token);
                };
                Uri serviceUrl = await GetServiceUrlAsync(device, ct);
                await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
            }
            catch (OnvifResponseException ex)
            {
                ThrowIfSpecializedOnvifMediaError(ex);
                throw;
            }
        }

        public async Task AddVideoEncoderToProfileAsync(OnvifDevice device, ProfileId profileId, VideoEncoderConfigurationId encoderId, CancellationToken ct)
        {
            try
            {
                Action<Api.MediaServices.Media> func = service =>
                {
                    Log.Debug("AddVideoEncoderConfiguration {0}, {1}, {2}", device, profileId, encoderId.Token);
                    // Attaches an existing video encoder configuration to the profile by token.
                    service.AddVideoEncoderConfiguration(profileId.Token, encoderId.Token);
                };
                Uri serviceUrl = await GetServiceUrlAsync(device, ct);
                await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
            }
            catch (OnvifResponseException ex)
            {
                ThrowIfSpecializedOnvifMediaError(ex);
                throw;
            }
        }

        public async Task AddAudioEncoderToProfileAsync(OnvifDevice device, ProfileId profileId, AudioEncoderConfigurationId encoderId, CancellationToken ct)
        {
            try
            {
                Action<Api.MediaServices.Media> func = service =>
                {
                    Log.Debug("AddAudioEncoderConfiguration {0}, {1}, {2}", device, profileId, encoderId.Token);
                    // Same SOAP request as AddAudioEncoderConfigurationAsync above, with a log
                    // line that also names the profile and encoder.
                    service.AddAudioEncoderConfiguration(profileId.Token, encoderId.Token);
                };
                Uri serviceUrl = await GetServiceUrlAsync(device, ct);
                await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
            }
            catch (OnvifResponseException ex)
            {
                ThrowIfSpecializedOnvifMediaError(ex);
                throw;
            }
        }

        public async Task<Uri> GetStreamUrlAsync(OnvifDevice device, ProfileId profileId, RtspTransport rtspTransport, CancellationToken ct)
        {
            try
            {
                // Built locally before any network call, so an unsupported transport fails without
                // contacting the device.
                StreamSetup streamSetup = GetStreamSetup(rtspTransport);
                // A no-profile fault is already turned into NoProfileException inside
                // GetStreamUriAsync, carrying the profile id; other faults are rethrown from there
                // and reach the catch below.
                MediaUri mediaUri = await GetStreamUriAsync(device, profileId, streamSetup, ct);
                // Devices may return a URI with an empty host; this gives it a host and port so
                // that new Uri can parse it.
                return GetStreamUriWithLocalAddress(mediaUri.Uri);
            }
            catch (OnvifResponseException ex)
            {
                ThrowIfSpecializedOnvifMediaError(ex);
                throw;
            }
        }

        public async Task AddPtzConfigurationAsync(OnvifDevice device, ProfileId profileId, Ptz.ConfigurationId configurationId, CancellationToken ct)
        {
            try
            {
                Action<Api.MediaServices.Media> func = service =>
                {
                    // The log line names neither the device nor the tokens.
                    Log.Debug("AddPTZConfiguration");
                    service.AddPTZConfiguration(profileId.Token, configurationId.Token);
                };
                Uri serviceUrl = await GetServiceUrlAsync(device, ct);
                await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
            }
            catch (OnvifResponseException ex)
            {
                ThrowIfSpecializedOnvifMediaError(ex);
                throw;
            }
        }

        /// <summary>
        /// No fault mapping; the raw capabilities are mapped by Converter.ToServiceCapabilities.
        /// </summary>
        public async Task<ServiceCapabilities> GetServiceCapabilitiesAsync(OnvifDevice device, CancellationToken ct)
        {
            Func<Api.MediaServices.Media, Capabilities4> func = service =>
            {
                Log.Debug("GetServiceCapabilities");
                return service.GetServiceCapabilities();
            };
            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            var capabilities = await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
            return Converter.ToServiceCapabilities(capabilities);
        }

        /// <summary>
        /// Shared by both public GetVideoEncoderOptionsAsync overloads, which differ only in
        /// whether configurationId is null.
        /// </summary>
        private async Task<VideoEncoderOptions> InternalGetVideoEncoderOptionsAsync(OnvifDevice device, VideoEncoderConfigurationId configurationId, CancellationToken ct)
        {
            Func<Api.MediaServices.Media, VideoEncoderConfigurationOptions> func = service =>
            {
                Log.Debug("GetVideoEncoderConfigurationOptions {0}", device);
                // A null configurationId sends no configuration token, and the profile token is
                // always left out, so the request is narrowed at most by configuration.
                return service.GetVideoEncoderConfigurationOptions(configurationId == null ? null : configurationId.Token, null);
            };
            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            var videoEncoderConfigurationOptions = await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
            return Converter.ToVideoEncoderOptions(videoEncoderConfigurationOptions);
        }

        /// <summary>
        /// Returns the raw proxy configuration rather than a model type, which is what lets
        /// SetVideoEncoderConfigurationAsync copy SessionTimeout and Multicast from it. Faults are
        /// not mapped.
        /// </summary>
        private async Task<Api.VideoEncoderConfiguration> InternalGetVideoEncoderConfigurationAsync(OnvifDevice device, VideoEncoderConfigurationId id, CancellationToken ct)
        {
            Func<Api.MediaServices.Media, Api.VideoEncoderConfiguration> func = service =>
            {
                Log.Debug("GetVideoEncoderConfiguration {0}, {1}", device, id);
                return service.GetVideoEncoderConfiguration(id.Token);
            };
            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            return await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
        }

        private async Task<MediaUri> GetStreamUriAsync(OnvifDevice device, ProfileId profileId, StreamSetup streamSetup, CancellationToken ct)
        {
            try
            {
                // The token string is captured by the delegate, so the call uses the value read
                // here.
                string mediaProfileToken = profileId.Token;
                Func<Api.MediaServices.Media, MediaUri> func = service =>
                {
                    Log.Debug("GetStreamUri {0}, {1}", device, mediaProfileToken);
                    // StreamSetup fixes unicast streaming and the transport protocol chosen by the
                    // caller.
                    return service.GetStreamUri(streamSetup, mediaProfileToken);
                };
                Uri serviceUrl = await GetServiceUrlAsync(device, ct);
                return await onvif.CallAsync(func, serviceUrl, device.Credential, ct);
            }
            catch (OnvifResponseException ex)
            {
                // Only the no-profile case is handled here so the resulting exception can carry
                // profileId; every other fault is rethrown unchanged for the caller's handler.
                if (IsNoProfileError(ex))
                {
                    throw new NoProfileException(ex, profileId);
                }
                throw;
            }
        }

        private static Uri GetStreamUriWithLocalAddress(string mediaUriText)
        {
            string baseUrlText = mediaUriText;
            if (mediaUriText.StartsWith("http:///", StringComparison.Ordinal))
            {
                baseUrlText = "http://address:80/" + mediaUriText.Substring("http:///".Length);
            }
            else if (mediaUriText.StartsWith("rtsp:///", StringComparison.Ordinal))
            {
                baseUrlText = "rtsp://address:554/" + mediaUriText.Substring("rtsp:///".Length);
            }

            return new Uri(baseUrlText);
        }

        /// <summary>
        /// Always asks for RTP unicast; only the transport protocol varies with the caller's
        /// choice.
        /// </summary>
        private static StreamSetup GetStreamSetup(RtspTransport rtspTransport)
        {
            return new StreamSetup
            {
                Stream = StreamType.RTPUnicast,
                Transport = new Transport { Protocol = GetTransportProtocol(rtspTransport) }
            };
        }

        /// <summary>
        /// Maps the program's transport choice to the ONVIF TransportProtocol value.
        /// </summary>
        private static TransportProtocol GetTransportProtocol(RtspTransport rtspTransport)
        {
            switch (rtspTransport)
            {
                case RtspTransport.Tcp:
                    // TCP transport maps to ONVIF's RTSP protocol, where RTP runs inside the RTSP
                    // TCP connection.
                    return TransportProtocol.RTSP;

                case RtspTransport.Http:
                    return TransportProtocol.HTTP;

                default:
                    // Any other value, including an undefined number cast to the enum, throws the
                    // exception built by Asserter.FailException.
                    throw Asserter.FailException("Unsupported RTSP transport: {0}", rtspTransport);
            }
        }

        /// <summary>
        /// Order matters: an AudioNotSupported fault also has ActionNotSupported as its first
        /// subcode, so it must be tested before IsActionNotSupportedError, or audio faults would
        /// come out as plain ActionNotSupportedException. If nothing matches the method returns
        /// normally, and the caller's bare throw rethrows the original.
        /// </summary>
        private static void ThrowIfSpecializedOnvifMediaError(OnvifResponseException e)
        {
            if (IsNoProfileError(e))
            {
                throw new NoProfileException(e);
            }

            if (IsAudioNotSupportedError(e))
            {
                throw new AudioNotSupportedException(e);
            }

            if (IsActionNotSupportedError(e))
            {
                throw new ActionNotSupportedException(e);
            }

            if (IsMaxNumberOfProfilesReached(e))
            {
                // Built without the original exception, so the fault details are not attached to
                // what the caller receives.
                throw new MaxNumberOfProfilesReachedException();
            }
        }

        /// <summary>
        /// Needs the full chain Sender, then InvalidArgVal, then NoProfile. The guard returns false
        /// when the inner exception is not a FaultException or either subcode level is missing, so
        /// a fault with only one subcode never matches.
        /// </summary>
        private static bool IsNoProfileError(OnvifResponseException onvifResponseException)
        {
            var faultException = onvifResponseException.InnerException as FaultException;
            if (faultException?.Code?.SubCode?.SubCode == null)
            {
                return false;
            }

            return string.Equals(faultException.Code.Name,  "Sender", StringComparison.Ordinal)
                   && string.Equals(faultException.Code.SubCode.Name, "InvalidArgVal", StringComparison.Ordinal)
                   && string.Equals(faultException.Code.SubCode.SubCode.Name, "NoProfile", StringComparison.Ordinal);
        }

        /// <summary>
        /// Every operation calls this before its SOAP request, always asking for the Media service
        /// type.
        /// </summary>
        private Task<Uri> GetServiceUrlAsync(OnvifDevice device, CancellationToken ct)
        {
            return onvifUrlService.GetServiceUrlAsync(device, ServiceType.Media, ct);
        }

        /// <summary>
        /// Checks only the first subcode level, so it also matches ActionNotSupported faults that
        /// carry a deeper subcode such as AudioNotSupported; see the order in
        /// ThrowIfSpecializedOnvifMediaError.
        /// </summary>
        private static bool IsActionNotSupportedError(OnvifResponseException onvifResponseException)
        {
            var faultException = onvifResponseException.InnerException as FaultException;
            if (faultException?.Code?.SubCode == null)
            {
                return false;
            }

            return string.Equals(faultException.Code.SubCode.Name, "ActionNotSupported", StringComparison.Ordinal);
        }

        /// <summary>
        /// Matches only when the first subcode is ActionNotSupported and the second is
        /// AudioNotSupported; a fault with one subcode level returns false here and is left to
        /// IsActionNotSupportedError.
        /// </summary>
        private static bool IsAudioNotSupportedError(OnvifResponseException onvifResponseException)
        {
            var faultException = onvifResponseException.InnerException as FaultException;
            if (faultException?.Code.SubCode?.SubCode == null)
            {
                return false;
            }

            return string.Equals(faultException.Code.SubCode.Name, "ActionNotSupported", StringComparison.Ordinal)
                   && string.Equals(faultException.Code.SubCode.SubCode.Name, "AudioNotSupported", StringComparison.Ordinal);
        }

        /// <summary>
        /// Matches the two-level subcode chain Action then MaxNVTProfiles; the top-level code name
        /// is not checked, unlike IsNoProfileError.
        /// </summary>
        private static bool IsMaxNumberOfProfilesReached(OnvifResponseException onvifResponseException)
        {
            var faultException = onvifResponseException.InnerException as FaultException;
            if (faultException?.Code.SubCode?.SubCode == null)
            {
                return false;
            }

            return string.Equals(faultException.Code.SubCode.Name, "Action", StringComparison.Ordinal)
                   && string.Equals(faultException.Code.SubCode.SubCode.Name, "MaxNVTProfiles", StringComparison.Ordinal);
        }
    }
}
