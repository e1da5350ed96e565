/*
 * Holds the token of a PTZ node, which equals only another NodeId holding the same token (compared
 * ordinally, so case matters).
 */
using System.Globalization;

namespace Telvonex.Onvif.Ptz
{
    public class NodeId : OnvifEntityId
    {
        public NodeId(string token)
            : base(token)
        {
        }

        public static explicit operator NodeId(string token)
        {
            return new NodeId(token);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "PTZ node \"{0}\"", Token);
        }
    }
}
