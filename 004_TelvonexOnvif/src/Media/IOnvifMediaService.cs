namespace Telvonex.Onvif.Media
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Exposes methods to get media information from a device.
    /// </summary>
    public interface IOnvifMediaService
    {
        /// <summary>
        /// Associated an audio encoder to a media profile.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="profileId">The profile id.</param>
        /// <param name="configurationId">The configuration id.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task"/> task.
        /// </returns>
        Task AddAudioEncoderConfigurationAsync(OnvifDevice device, ProfileId profileId, AudioEncoderConfigurationId configurationId, CancellationToken ct);

        /// <summary>
        /// Removes an audio encoder configuration from a profile.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="profileId">The profile id.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task"/> task.
        /// </returns>
        Task RemoveAudioEncoderConfigurationAsync(OnvifDevice device, ProfileId profileId, CancellationToken ct);

        /// <summary>
        /// Associated an audio source to a media profile.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="profileId">The profile id.</param>
        /// <param name="configurationId">The configuration id.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task"/> task.
        /// </returns>
        Task AddAudioSourceConfigurationAsync(OnvifDevice device, ProfileId profileId, AudioSourceConfigurationId configurationId, CancellationToken ct);

        /// <summary>
        /// Removes an audio source configuration from a profile.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="profileId">The profile id.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task"/> task.
        /// </returns>
        Task RemoveAudioSourceConfigurationAsync(OnvifDevice device, ProfileId profileId, CancellationToken ct);

        /// <summary>
        /// Gets audio encoders compatible for a given media profile.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="profileId">The profile id.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns the audio encoders.
        /// </returns>
        Task<IEnumerable<AudioEncoderConfigurationInfo>> GetCompatibleAudioEncoderConfigurationsAsync(
            OnvifDevice device, ProfileId profileId, CancellationToken ct);

        /// <summary>
        /// Gets audio sources compatible for a given media profile.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="profileId">The profile id.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns the audio sources.
        /// </returns>
        Task<IEnumerable<AudioSourceConfiguration>> GetCompatibleAudioSourceConfigurationsAsync(
            OnvifDevice device, ProfileId profileId, CancellationToken ct);

        /// <summary>
        /// Gets compatible video source configurations.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="profileId">The profile id.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task{IReadOnlyList{VideoSourceConfiguration}}"/> task.
        /// </returns>
        Task<IReadOnlyList<VideoSourceConfiguration>> GetCompatibleVideoSourceConfigurationsAsync(OnvifDevice device, ProfileId profileId, CancellationToken ct);

        /// <summary>
        /// Gets compatible video encoder configurations.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="profileId">The profile id.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task{IReadOnlyList{VideoEncoderConfigurationInfo}}"/> task.
        /// </returns>
        Task<IReadOnlyList<VideoEncoderConfigurationInfo>> GetCompatibleVideoEncoderConfigurationsAsync(
            OnvifDevice device, ProfileId profileId, CancellationToken ct);

        /// <summary>
        /// Returns a list of video sources of a device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns all video sources <see cref="Task{IReadOnlyList{VideoSourceId}}"/> task.
        /// </returns>
        Task<IReadOnlyList<VideoSourceId>> GetVideoSourcesAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Returns a list of video source configurations of a device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a list of video source configurations.
        /// </returns>
        Task<IReadOnlyList<VideoSourceConfiguration>> GetVideoSourceConfigurationsAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Returns a lists of audio sources of a device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns all audio sources <see cref="Task{IReadOnlyList{AudioSourceId}}"/> task.
        /// </returns>
        Task<IReadOnlyList<AudioSourceId>> GetAudioSourcesAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Returns all audio source configurations.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task{IEnumerable{AudioSourceConfiguration}}"/> task.
        /// </returns>
        Task<IEnumerable<AudioSourceConfiguration>> GetAudioSourceConfigurationsAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Returns a list of audio outputs of a device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task{IReadOnlyList{AudioOutputId}}"/> task.
        /// </returns>
        Task<IReadOnlyList<AudioOutputId>> GetAudioOutputsAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Returns all available video encoder options.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task{VideoEncoderOptions}"/> task.
        /// </returns>
        Task<VideoEncoderOptions> GetVideoEncoderOptionsAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Returns all video encoder options for the given video encoder configuration.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="configurationId">The video encoder configuration id.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task{VideoEncoderOptions}"/> task.
        /// </returns>
        Task<VideoEncoderOptions> GetVideoEncoderOptionsAsync(OnvifDevice device, VideoEncoderConfigurationId configurationId, CancellationToken ct);

        /// <summary>
        /// Returns all suported video encoder configurations.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task{IReadOnlyList{VideoEncoderConfigurationInfo}}"/> task.
        /// </returns>
        Task<IReadOnlyList<VideoEncoderConfigurationInfo>> GetVideoEncoderConfigurationInfosAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Return all supported audio encoder configurations.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task{IReadOnlyList{AudioEncoderConfigurationInfo}}"/> task.
        /// </returns>
        Task<IReadOnlyList<AudioEncoderConfigurationInfo>> GetAudioEncoderConfigurationInfosAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Sets video encoder configuration.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="id">The video encoder configuration id.</param>
        /// <param name="configuration">The video encoder configuration.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task"/> task.
        /// </returns>
        Task SetVideoEncoderConfigurationAsync(OnvifDevice device, VideoEncoderConfigurationId id, VideoEncoderConfiguration configuration, CancellationToken ct);

        /// <summary>
        /// Gets a profile from a device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="profileId">The profile id.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task{OnvifProfile}"/> task.
        /// </returns>
        Task<OnvifProfile> GetProfileAsync(OnvifDevice device, ProfileId profileId, CancellationToken ct);

        /// <summary>
        /// Returns all the device profiles.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task{IReadOnlyList{OnvifProfile}}"/> task.
        /// </returns>
        Task<IReadOnlyList<OnvifProfile>> GetProfilesAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Creates a media profile.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="profileId">The profile id.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task"/> task.
        /// </returns>
        Task CreateProfileAsync(OnvifDevice device, ProfileId profileId, CancellationToken ct);

        /// <summary>
        /// Deletes media profile.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="profileId">The profile id.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task"/> task.
        /// </returns>
        Task DeleteProfileAsync(OnvifDevice device, ProfileId profileId, CancellationToken ct);

        /// <summary>
        /// Adds a video source to a media profile.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="profileId">The profile id.</param>
        /// <param name="videoSourceConfigurationId">The video source.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task"/> task.
        /// </returns>
        Task AddVideoSourceConfigurationToProfileAsync(OnvifDevice device, ProfileId profileId, VideoSourceConfigurationId videoSourceConfigurationId, CancellationToken ct);

        /// <summary>
        /// Adds an audio source to a media profile.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="profileId">The profile id.</param>
        /// <param name="audioSource">The audio source to be added.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task"/> task.
        /// </returns>
        Task AddAudioSourceToProfileAsync(OnvifDevice device, ProfileId profileId, AudioSourceConfigurationId audioSource, CancellationToken ct);

        /// <summary>
        /// Adds an encoder to a media profile.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="profileId">
        /// The profile id.
        /// This profile must already have a source configuration associated.
        /// </param>
        /// <param name="encoderId">The video encoder configuration id.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task"/> task.
        /// </returns>
        Task AddVideoEncoderToProfileAsync(OnvifDevice device, ProfileId profileId, VideoEncoderConfigurationId encoderId, CancellationToken ct);

        /// <summary>
        /// Adds an audio encoder to a media profile.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="profileId">
        /// The profile id.
        /// This profile must already have an audio source configuration associated.
        /// </param>
        /// <param name="encoderId">The audio encoder configuration id.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task"/> task.
        /// </returns>
        Task AddAudioEncoderToProfileAsync(OnvifDevice device, ProfileId profileId, AudioEncoderConfigurationId encoderId, CancellationToken ct);

        /// <summary>
        /// Gets URL from which RTSP(Real-Time Streaming Protocol) media stream may be accessed using the given profile id and transport mode
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="profileId">The profile id.</param>
        /// <param name="rtspTransport">The value indicating the requested rtsp transport method.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task{Uri}"/> task.
        /// </returns>
        Task<Uri> GetStreamUrlAsync(OnvifDevice device, ProfileId profileId, RtspTransport rtspTransport, CancellationToken ct);

        /// <summary>
        /// Adds a PTZ configuration to a profile.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="profileId">The profile id.</param>
        /// <param name="configurationId">The PTZ configuration id.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task"/> task .
        /// </returns>
        Task AddPtzConfigurationAsync(OnvifDevice device, ProfileId profileId, Ptz.ConfigurationId configurationId, CancellationToken ct);

        /// <summary>
        /// Gets media service capabilities
        /// </summary>
        /// <param name="device">The device</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task{ServiceCapabilities}"/> task.
        /// </returns>
        Task<ServiceCapabilities> GetServiceCapabilitiesAsync(OnvifDevice device, CancellationToken ct);
    }
}
