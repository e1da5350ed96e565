/*
 * Turns PTZ service responses into read-only lists of nodes, configurations and presets, and turns
 * the library's Speed and Vector into the protocol's PTZSpeed and PTZVector.
 */
using System.Collections.Generic;
using System.Linq;
using Telvonex.Onvif.Api;
using Telvonex.Onvif.Api.PtzServices;

namespace Telvonex.Onvif.Ptz.Private
{
    /// <summary>
    /// Maps between the PTZ model and the generated protocol types.
    /// </summary>
    internal static class Converter
    {
        public static IReadOnlyList<Node> ToPtzInfos(GetNodesResponse response)
        {
            // A response without a node array gives an empty list instead of throwing; each node
            // keeps its token as its id.
            return (response.PTZNode ?? new PTZNode[0]).Select(ToPtzInfo).ToList();
        }

        public static Node ToPtzInfo(PTZNode node)
        {
            return new Node(new NodeId(node.token), node.Name);
        }

        public static IReadOnlyList<PtzConfiguration> ToPtzConfigurations(GetConfigurationsResponse response)
        {
            // The node id is built from the configuration's node token, so it equals the Id of the
            // matching Node from ToPtzInfos whenever the device reports the same token.
            return (response.PTZConfiguration ?? new PTZConfiguration[0])
                .Select(c => new PtzConfiguration(new ConfigurationId(c.token), c.Name, new NodeId(c.NodeToken)))
                .ToList();
        }

        public static IReadOnlyList<Preset> ToPresets(GetPresetsResponse response)
        {
            return (response.Preset ?? new PTZPreset[0]).Select(p => new Preset(new PresetId(p.token), p.Name)).ToList();
        }

        /// <summary>
        /// No speed (null) lets the device use its default speed.
        /// </summary>
        public static PTZSpeed ToPtzSpeed(Speed speed)
        {
            if (speed == null)
            {
                return null;
            }

            // Pan and tilt go into one 2D vector as x and y, and zoom into a 1D vector; e.g.
            // Speed(0.5, -0.2, 0) gives PanTilt (0.5, -0.2) and Zoom 0.
            return new PTZSpeed { PanTilt = new Vector2D { x = speed.Pan, y = speed.Tilt }, Zoom = new Vector1D { x = speed.Zoom } };
        }

        public static PTZVector ToPtzVector(Vector vector)
        {
            // This method has no null case: a null vector throws when vector.Pan is read.
            return new PTZVector { PanTilt = new Vector2D { x = vector.Pan, y = vector.Tilt }, Zoom = new Vector1D { x = vector.Zoom } };
        }
    }
}
