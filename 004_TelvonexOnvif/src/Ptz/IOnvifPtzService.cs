namespace Telvonex.Onvif.Ptz
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Onvif.Media;

    /// <summary>
    /// Exposes the PTZ operations of a device.
    /// </summary>
    public interface IOnvifPtzService
    {
        Task<IReadOnlyList<Node>> GetNodesAsync(OnvifDevice device, CancellationToken ct);

        Task<Node> GetNodeAsync(NodeId nodeId, OnvifDevice device, CancellationToken ct);

        Task<IReadOnlyList<PtzConfiguration>> GetConfigurationsAsync(OnvifDevice device, CancellationToken ct);

        Task<IReadOnlyList<Preset>> GetPresetsAsync(ProfileId profileId, OnvifDevice device, CancellationToken ct);

        Task GoToPresetAsync(ProfileId profileId, PresetId presetId, Speed speed, OnvifDevice device, CancellationToken ct);

        Task AbsoluteMoveAsync(ProfileId profileId, Vector position, Speed speed, OnvifDevice device, CancellationToken ct);

        Task RelativeMoveAsync(ProfileId profileId, Vector translation, Speed speed, OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Moves at the given velocity until stopped or until the timeout (an xs:duration, or null) ends.
        /// </summary>
        Task ContinuousMoveAsync(ProfileId profileId, Speed velocity, string timeout, OnvifDevice device, CancellationToken ct);

        Task StopAsync(ProfileId profileId, bool panTilt, bool zoom, OnvifDevice device, CancellationToken ct);
    }
}
