/*
 * Turns the text of an SDP session description into a list of media sections, one per "m=" line,
 * in the order they appear. Parse walks the lines once: each "m=" line opens a new section, and
 * each later "a=" line is handed to that section. The static payload-type defaults are set before
 * any attribute is read, so a later a=rtpmap replaces them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Telvonex.MediaStreaming.Protocols.Rtsp
{
    /// <summary>
    /// One media ("m=") section of an SDP session description with the attributes this
    /// library uses: the RTP payload type with its encoding name and clock rate (a=rtpmap, or
    /// the static payload types), a=fmtp parameters, a=control and the picture size
    /// (a=framesize or a=x-dimensions).
    /// </summary>
    internal sealed class MediaDescription
    {
        public string Media { get; private set; }

        /// <summary>
        /// This is the first payload format on the "m=" line. It is -1 when the line has fewer than
        /// four fields or that field is not a number.
        /// </summary>
        public int PayloadType { get; private set; }

        public string EncodingName { get; private set; }

        public int ClockRate { get; private set; }

        /// <summary>
        /// Keys compare without regard to case, so a lookup such as "sprop-parameter-sets" matches
        /// whatever case the device used.
        /// </summary>
        public Dictionary<string, string> Format { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string Control { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public static List<MediaDescription> Parse(string sdp)
        {
            var media = new List<MediaDescription>();
            MediaDescription current = null;
            // Splitting on '\n' and trimming each line handles both "\r\n" and "\n" endings. Lines
            // before the first "m=" and lines that are neither "m=" nor "a=" are skipped.
            foreach (var rawLine in sdp.Split('\n'))
            {
                var line = rawLine.Trim();
                if (line.StartsWith("m=", StringComparison.Ordinal))
                {
                    var fields = line.Substring(2).Split(' ');
                    // An "m=" line holds media, port, protocol and formats. For example, "video 0
                    // RTP/AVP 96" gives Media "video" and PayloadType 96; formats after the first
                    // are not kept.
                    current = new MediaDescription { Media = fields[0], PayloadType = fields.Length > 3 ? ToInt(fields[3]) : -1 };
                    current.SetStaticPayloadType();
                    media.Add(current);
                }
                else if (current != null && line.StartsWith("a=", StringComparison.Ordinal))
                {
                    current.ParseAttribute(line.Substring(2));
                }
            }

            return media;
        }

        private static int ToInt(string text)
        {
            int value;
            // Any text that is not a whole integer, including empty text, yields -1 rather than an
            // exception.
            return int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : -1;
        }

        /// <summary>
        /// Fills in the encoding and clock rate for the static payload types 0, 8 and 26, which
        /// need no a=rtpmap. Other numbers leave both unset.
        /// </summary>
        private void SetStaticPayloadType()
        {
            switch (PayloadType)
            {
                case 0:
                    EncodingName = "PCMU";
                    ClockRate = 8000;
                    break;
                case 8:
                    EncodingName = "PCMA";
                    ClockRate = 8000;
                    break;
                case 26:
                    EncodingName = "JPEG";
                    ClockRate = 90000;
                    break;
            }
        }

        private void ParseAttribute(string attribute)
        {
            // Splits "name:value" at the first colon. For "rtpmap:96 H264/90000" the value is "96
            // H264/90000", and afterPayloadType is "H264/90000".
            var colon = attribute.IndexOf(':');
            var name = colon < 0 ? attribute : attribute.Substring(0, colon);
            var value = colon < 0 ? string.Empty : attribute.Substring(colon + 1).Trim();
            var space = value.IndexOf(' ');
            var afterPayloadType = space < 0 ? string.Empty : value.Substring(space + 1).Trim();
            switch (name)
            {
                case "control":
                    Control = value;
                    break;
                case "rtpmap":
                    var encoding = afterPayloadType.Split('/');
                    EncodingName = encoding[0];
                    // "H264/90000" gives encoding "H264" and rate 90000. With no slash, the rate
                    // defaults to 90000.
                    ClockRate = encoding.Length > 1 ? ToInt(encoding[1]) : 90000;
                    break;
                case "fmtp":
                    foreach (var parameter in afterPayloadType.Split(';'))
                    {
                        // Each pair is split at its first '=', so base64 padding at the end of a
                        // value stays in it. Pairs with no key or no '=' are dropped, and a
                        // repeated key keeps its last value.
                        var equals = parameter.IndexOf('=');
                        if (equals > 0)
                        {
                            Format[parameter.Substring(0, equals).Trim()] = parameter.Substring(equals + 1).Trim();
                        }
                    }

                    break;
                case "framesize":
                    // a=framesize puts the size after the payload number, as "1280-720".
                    // a=x-dimensions has no payload number and uses "1280,720". Both give Width
                    // 1280 and Height 720, and anything but exactly two parts is ignored.
                    SetSize(afterPayloadType.Split('-'));
                    break;
                case "x-dimensions":
                    SetSize(value.Split(','));
                    break;
            }
        }

        private void SetSize(string[] size)
        {
            if (size.Length == 2)
            {
                Width = ToInt(size[0]);
                Height = ToInt(size[1]);
            }
        }
    }
}
