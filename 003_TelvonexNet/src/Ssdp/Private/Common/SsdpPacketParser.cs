using System;

namespace Telvonex.Net.Ssdp.Private.Common
{
    internal static class SsdpPacketParser
    {
        /// <summary>Null unless the text is a NOTIFY packet.</summary>
        public static SsdpPacket ParseNotifyPacket(string packet)
        {
            return Parse(packet, SsdpPacket.NotifyStartLine);
        }

        /// <summary>Null unless the text is an M-SEARCH packet.</summary>
        public static SsdpPacket ParseSearchPacket(string packet)
        {
            return Parse(packet, SsdpPacket.SearchStartLine);
        }

        /// <summary>Null unless the text is a 200 OK answer.</summary>
        public static SsdpPacket ParseSearchResponsePacket(string packet)
        {
            return Parse(packet, SsdpPacket.ResponseStartLine);
        }

        /// <summary>True when the search asks for all devices (ssdp:all) or for the target.</summary>
        public static bool SearchTargetMatches(SsdpPacket searchPacket, string searchTarget)
        {
            var target = searchPacket["ST"];
            return target == "ssdp:all" || string.Equals(target, searchTarget, StringComparison.OrdinalIgnoreCase);
        }

        private static SsdpPacket Parse(string text, string startLine)
        {
            var lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (!string.Equals(lines[0].Trim(), startLine, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var packet = new SsdpPacket(startLine);
            for (var i = 1; i < lines.Length && lines[i].Length > 0; i++)
            {
                var colon = lines[i].IndexOf(':');
                if (colon > 0)
                {
                    packet[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                }
            }

            return packet;
        }
    }
}
