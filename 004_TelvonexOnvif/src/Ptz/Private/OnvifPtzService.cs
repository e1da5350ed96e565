/*
 * Client for a device's PTZ service: it lists nodes, configurations and presets, and drives
 * preset, absolute, relative and continuous moves and stops. Each public method wraps one PTZ
 * proxy call in a delegate that logs and issues the request, resolves the PTZ service URL through
 * GetServiceUrlAsync, and hands the delegate, URL, device.Credential and the token to
 * IOnvifService<PTZ>.CallAsync. Query methods map the raw response through Converter, while
 * commands convert their arguments with Converter inside the delegate. The two injected services
 * are the only state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Onvif.Api;
using Telvonex.Onvif.Api.PtzServices;
using Telvonex.Onvif.Common.ServiceCommunication;
using Telvonex.Onvif.Devices;
using Telvonex.Onvif.Media;

namespace Telvonex.Onvif.Ptz.Private
{
    /// <summary>
    /// Each call names its own device, so the class keeps no per-device state beyond its two
    /// readonly dependencies.
    /// </summary>
    internal class OnvifPtzService : IOnvifPtzService
    {
        private readonly IOnvifService<PTZ> onvif;
        private readonly IOnvifUrlService onvifUrlService;

        public OnvifPtzService(IOnvifService<PTZ> onvif, IOnvifUrlService onvifUrlService)
        {
            this.onvif = onvif;
            this.onvifUrlService = onvifUrlService;
        }

        public async Task<IReadOnlyList<Node>> GetNodesAsync(OnvifDevice device, CancellationToken ct)
        {
            // The lambda captures device, and Log.Debug runs only when the delegate is invoked,
            // not when GetNodesAsync is entered.
            Func<PTZ, GetNodesResponse> func = service =>
            {
                Log.Debug("GetNodesAsync {0}", device);
                return service.GetNodes(new GetNodesRequest());
            };

            // The URL lookup is awaited while the arguments are evaluated, so it completes, and
            // any failure surfaces, before CallAsync is reached.
            GetNodesResponse response = await onvif.CallAsync(
                func,
                await GetServiceUrlAsync(device, ct),
                device.Credential,
                ct);

            // Converter maps the proxy response into the read-only list of Node values returned to
            // the caller.
            return Converter.ToPtzInfos(response);
        }

        public async Task<Node> GetNodeAsync(NodeId nodeId, OnvifDevice device, CancellationToken ct)
        {
            // nodeId.Token is read inside the delegate, so the node id is only dereferenced when
            // the request is built.
            Func<PTZ, PTZNode> func = service =>
            {
                Log.Debug("GetNodeAsync {0}", device);
                return service.GetNode(nodeId.Token);
            };

            PTZNode response = await onvif.CallAsync(
                func,
                await GetServiceUrlAsync(device, ct),
                device.Credential,
                ct);

            return Converter.ToPtzInfo(response);
        }

        public async Task<IReadOnlyList<PtzConfiguration>> GetConfigurationsAsync(OnvifDevice device, CancellationToken ct)
        {
            // Same pattern as GetNodesAsync, sending an empty request.
            Func<PTZ, GetConfigurationsResponse> func = service =>
            {
                Log.Debug("GetConfigurationsAsync {0}", device);
                return service.GetConfigurations(new GetConfigurationsRequest());
            };

            GetConfigurationsResponse response = await onvif.CallAsync(
                func,
                await GetServiceUrlAsync(device, ct),
                device.Credential,
                ct);

            return Converter.ToPtzConfigurations(response);
        }

        public async Task<IReadOnlyList<Preset>> GetPresetsAsync(ProfileId profileId, OnvifDevice device, CancellationToken ct)
        {
            // Presets are requested for one media profile, identified by its token.
            Func<PTZ, GetPresetsResponse> func = service =>
            {
                Log.Debug("GetPresetsAsync {0}", device);
                return service.GetPresets(new GetPresetsRequest(profileId.Token));
            };

            GetPresetsResponse response = await onvif.CallAsync(
                func,
                await GetServiceUrlAsync(device, ct),
                device.Credential,
                ct);

            return Converter.ToPresets(response);
        }

        public async Task GoToPresetAsync(ProfileId profileId, PresetId presetId, Speed speed, OnvifDevice device, CancellationToken ct)
        {
            // GotoPreset returns nothing used here, so this uses the Action overload and the
            // awaited task carries no result.
            Action<PTZ> func = service =>
            {
                Log.Debug("GoToPresetAsync {0}", device);
                service.GotoPreset(
                    profileId.Token,
                    presetId.Token,
                    Converter.ToPtzSpeed(speed));
            };

            await onvif.CallAsync(
                func,
                await GetServiceUrlAsync(device, ct),
                device.Credential,
                ct);
        }

        public async Task AbsoluteMoveAsync(ProfileId profileId, Vector position, Speed speed, OnvifDevice device, CancellationToken ct)
        {
            Action<PTZ> func = service =>
            {
                Log.Debug("AbsoluteMoveAsync {0}", device);
                // Position and speed are converted with Converter at the moment the request is
                // built.
                service.AbsoluteMove(
                    profileId.Token,
                    Converter.ToPtzVector(position),
                    Converter.ToPtzSpeed(speed));
            };

            await onvif.CallAsync(
                func,
                await GetServiceUrlAsync(device, ct),
                device.Credential,
                ct);
        }

        public async Task RelativeMoveAsync(ProfileId profileId, Vector translation, Speed speed, OnvifDevice device, CancellationToken ct)
        {
            Action<PTZ> func = service =>
            {
                Log.Debug("RelativeMoveAsync {0}", device);
                // The same conversion is applied, but the vector goes to RelativeMove as an offset
                // rather than a target.
                service.RelativeMove(
                    profileId.Token,
                    Converter.ToPtzVector(translation),
                    Converter.ToPtzSpeed(speed));
            };

            await onvif.CallAsync(
                func,
                await GetServiceUrlAsync(device, ct),
                device.Credential,
                ct);
        }

        public async Task ContinuousMoveAsync(ProfileId profileId, Speed velocity, string timeout, OnvifDevice device, CancellationToken ct)
        {
            // Unlike the other commands, this uses a Func whose ContinuousMoveResponse is awaited
            // and then discarded. timeout is passed through as an unparsed string.
            Func<PTZ, ContinuousMoveResponse> func = service =>
            {
                Log.Debug("ContinuousMoveAsync {0}", device);
                return service.ContinuousMove(
                    new ContinuousMoveRequest(
                        profileId.Token,
                        Converter.ToPtzSpeed(velocity),
                        timeout));
            };

            await onvif.CallAsync(
                func,
                await GetServiceUrlAsync(device, ct),
                device.Credential,
                ct);
        }

        public async Task StopAsync(ProfileId profileId, bool panTilt, bool zoom, OnvifDevice device, CancellationToken ct)
        {
            Action<PTZ> func = service =>
            {
                Log.Debug("StopAsync {0}", device);
                // panTilt and zoom are forwarded unchanged, choosing which motions the device
                // halts.
                service.Stop(
                    profileId.Token,
                    panTilt,
                    zoom);
            };

            await onvif.CallAsync(
                func,
                await GetServiceUrlAsync(device, ct),
                device.Credential,
                ct);
        }

        /// <summary>
        /// Returns the task from IOnvifUrlService without awaiting it, always asking for
        /// ServiceType.Ptz. Every public method calls this once per request.
        /// </summary>
        private Task<Uri> GetServiceUrlAsync(OnvifDevice device, CancellationToken ct)
        {
            return onvifUrlService.GetServiceUrlAsync(
                device,
                ServiceType.Ptz,
                ct);
        }
    }
}
