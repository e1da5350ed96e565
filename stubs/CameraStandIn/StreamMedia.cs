// Part of the camera stand-in: the media its streams carry, generated at the asked size: H.264
// (a correct SPS and PPS, IDR pictures of DC-predicted macroblocks, P pictures of skipped ones,
// a key frame every GovLength frames), JPEG pictures (plain grey, baseline, 4:2:0) and G.711
// µ-law silence, each cut into RTP payloads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CameraStandIn
{
    /// <summary>
    /// What a stream request asks for: from a media profile (profile=token) or from the VAPIX
    /// query (videocodec, resolution, fps, videokeyframeinterval, compression, audio, video).
    /// </summary>
    internal sealed class StreamSettings
    {
        public string VideoEncoding { get; set; }

        public int Width { get; set; } = 640;

        public int Height { get; set; } = 480;

        public int Fps { get; set; } = 30;

        public int GovLength { get; set; } = 30;

        /// <summary>
        /// The RTP JPEG Q: 1-99 for the standard tables scaled, 255 for tables sent in band.
        /// </summary>
        public int JpegQuality { get; set; } = 255;

        public bool Audio { get; set; }

        /// <summary>
        /// The settings the query asks for; null for a profile that does not exist.
        /// </summary>
        public static StreamSettings FromQuery(Func<string, string> query)
        {
            var settings = new StreamSettings();
            var token = query("profile");
            if (token != null)
            {
                MediaProfileState profile;
                if (!CameraState.Profiles.TryGetValue(token, out profile))
                {
                    return null;
                }

                VideoEncoderState encoder;
                if (profile.VideoEncoderConfigurationToken != null && CameraState.VideoEncoders.TryGetValue(profile.VideoEncoderConfigurationToken, out encoder))
                {
                    settings.VideoEncoding = encoder.Encoding;
                    settings.Width = encoder.Width;
                    settings.Height = encoder.Height;
                    settings.Fps = encoder.FrameRateLimit;
                    settings.GovLength = encoder.GovLength;
                }

                settings.Audio = profile.AudioEncoderConfigurationToken != null;
            }
            else
            {
                settings.VideoEncoding = query("video") == "0" ? null : (query("videocodec") ?? "h264").ToUpperInvariant();
                var resolution = (query("resolution") ?? "640x480").Split('x');
                settings.Width = Number(resolution[0], 640);
                settings.Height = Number(resolution.Length > 1 ? resolution[1] : null, 480);
                settings.Fps = Number(query("fps"), 30);
                settings.GovLength = Number(query("videokeyframeinterval"), 0);
                settings.JpegQuality = query("compression") == null ? 255 : Math.Max(1, Math.Min(99, 100 - Number(query("compression"), 30)));
                settings.Audio = query("audio") == "1";
            }

            settings.Fps = settings.Fps <= 0 || settings.Fps > 30 ? 30 : settings.Fps;
            settings.GovLength = settings.GovLength > 0 ? settings.GovLength : settings.Fps;
            return settings;
        }

        private static int Number(string text, int fallback)
        {
            int value;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }
    }

    /// <summary>
    /// One track of a stream: how the SDP names it, its clock and frame interval, and the RTP
    /// payloads of each of its frames (the last one gets the marker bit).
    /// </summary>
    internal abstract class StreamTrack
    {
        protected const int MaxPayload = 1200;

        protected StreamTrack(string media, int payloadType, string rtpMap, int clockRate, TimeSpan interval)
        {
            Media = media;
            PayloadType = payloadType;
            RtpMap = rtpMap;
            ClockRate = clockRate;
            Interval = interval;
        }

        public string Media { get; }

        public int PayloadType { get; }

        public string RtpMap { get; }

        public int ClockRate { get; }

        public TimeSpan Interval { get; }

        /// <summary>
        /// The a=fmtp parameters, or null.
        /// </summary>
        public virtual string Format => null;

        /// <summary>
        /// The interleaved channel its RTP goes on; -1 until SETUP.
        /// </summary>
        public int Channel { get; set; } = -1;

        public abstract List<byte[]> Frame(int index);
    }

    internal sealed class H264Track : StreamTrack
    {
        private readonly byte[] sps;
        private readonly byte[] pps;
        private readonly int macroblocks;
        private readonly int govLength;

        public H264Track(StreamSettings settings)
            : base("video", 96, "H264/90000", 90000, TimeSpan.FromSeconds(1.0 / settings.Fps))
        {
            govLength = settings.GovLength;
            var widthInMacroblocks = (settings.Width + 15) / 16;
            var heightInMacroblocks = (settings.Height + 15) / 16;
            macroblocks = widthInMacroblocks * heightInMacroblocks;
            var writer = new BitWriter();
            writer.Bits(66, 8);
            writer.Bits(0xC0, 8);
            writer.Bits(40, 8);
            writer.Golomb(0);
            writer.Golomb(0);
            writer.Golomb(2);
            writer.Golomb(1);
            writer.Bits(0, 1);
            writer.Golomb(widthInMacroblocks - 1);
            writer.Golomb(heightInMacroblocks - 1);
            writer.Bits(1, 1);
            writer.Bits(1, 1);
            var cropRight = ((widthInMacroblocks * 16) - settings.Width) / 2;
            var cropBottom = ((heightInMacroblocks * 16) - settings.Height) / 2;
            writer.Bits(cropRight > 0 || cropBottom > 0 ? 1 : 0, 1);
            if (cropRight > 0 || cropBottom > 0)
            {
                writer.Golomb(0);
                writer.Golomb(cropRight);
                writer.Golomb(0);
                writer.Golomb(cropBottom);
            }

            writer.Bits(0, 1);
            sps = writer.Nal(0x67);
            writer = new BitWriter();
            writer.Golomb(0);
            writer.Golomb(0);
            writer.Bits(0, 1);
            writer.Bits(0, 1);
            writer.Golomb(0);
            writer.Golomb(0);
            writer.Golomb(0);
            writer.Bits(0, 1);
            writer.Bits(0, 2);
            writer.SignedGolomb(0);
            writer.SignedGolomb(0);
            writer.SignedGolomb(0);
            writer.Bits(0, 3);
            pps = writer.Nal(0x68);
        }

        public override string Format => "packetization-mode=1;profile-level-id=42C028;sprop-parameter-sets="
            + Convert.ToBase64String(sps) + "," + Convert.ToBase64String(pps);

        public override List<byte[]> Frame(int index)
        {
            var inGop = index % govLength;
            var writer = new BitWriter();
            writer.Golomb(0);
            writer.Golomb(inGop == 0 ? 7 : 5);
            writer.Golomb(0);
            writer.Bits(inGop % 16, 4);
            if (inGop == 0)
            {
                writer.Golomb((index / govLength) % 2);
                writer.Bits(0, 2);
                writer.SignedGolomb(0);
                for (var i = 0; i < macroblocks; i++)
                {
                    // I_16x16, DC prediction, no coded coefficients: mb_type 3, chroma DC, no QP
                    // change, an empty DC block.
                    writer.Bits(0x27, 8);
                }

                var payloads = new List<byte[]> { StapA(sps, pps) };
                payloads.AddRange(Packetize(writer.Nal(0x65)));
                return payloads;
            }

            writer.Bits(0, 1);
            writer.Bits(0, 1);
            writer.Bits(0, 1);
            writer.SignedGolomb(0);
            writer.Golomb(macroblocks);
            return Packetize(writer.Nal(0x41));
        }

        private static byte[] StapA(params byte[][] nals)
        {
            var packet = new List<byte> { 24 | 0x60 };
            foreach (var nal in nals)
            {
                packet.Add((byte)(nal.Length >> 8));
                packet.Add((byte)nal.Length);
                packet.AddRange(nal);
            }

            return packet.ToArray();
        }

        /// <summary>
        /// A single NAL unit packet, or FU-A fragments for a large one.
        /// </summary>
        private static List<byte[]> Packetize(byte[] nal)
        {
            if (nal.Length <= MaxPayload)
            {
                return new List<byte[]> { nal };
            }

            var payloads = new List<byte[]>();
            for (var offset = 1; offset < nal.Length; offset += MaxPayload - 2)
            {
                var size = Math.Min(MaxPayload - 2, nal.Length - offset);
                var header = (nal[0] & 0x1F) | (offset == 1 ? 0x80 : 0) | (offset + size == nal.Length ? 0x40 : 0);
                payloads.Add(new[] { (byte)((nal[0] & 0xE0) | 28), (byte)header }.Concat(nal.Skip(offset).Take(size)).ToArray());
            }

            return payloads;
        }
    }

    /// <summary>
    /// JPEG over RTP (RFC 2435), type 1 (4:2:0); with Q 255 the quantization tables go in band.
    /// </summary>
    internal sealed class JpegTrack : StreamTrack
    {
        private readonly StreamSettings settings;
        private readonly byte[] scan;

        public JpegTrack(StreamSettings settings)
            : base("video", 26, "JPEG/90000", 90000, TimeSpan.FromSeconds(1.0 / settings.Fps))
        {
            this.settings = settings;
            scan = JpegImage.Scan(settings.Width, settings.Height);
        }

        public override List<byte[]> Frame(int index)
        {
            var payloads = new List<byte[]>();
            for (var offset = 0; offset < scan.Length; offset += MaxPayload)
            {
                var header = new List<byte> { 0, (byte)(offset >> 16), (byte)(offset >> 8), (byte)offset, 1, (byte)settings.JpegQuality, (byte)(settings.Width / 8), (byte)(settings.Height / 8) };
                if (offset == 0 && settings.JpegQuality >= 128)
                {
                    header.AddRange(new byte[] { 0, 0, 0, 128 });
                    header.AddRange(JpegImage.QuantizationTables);
                }

                payloads.Add(header.Concat(scan.Skip(offset).Take(MaxPayload)).ToArray());
            }

            return payloads;
        }
    }

    /// <summary>
    /// G.711 µ-law at 8 kHz, 20 ms of silence per packet.
    /// </summary>
    internal sealed class PcmuTrack : StreamTrack
    {
        public PcmuTrack()
            : base("audio", 0, "PCMU/8000", 8000, TimeSpan.FromMilliseconds(20))
        {
        }

        public override List<byte[]> Frame(int index)
        {
            return new List<byte[]> { Enumerable.Repeat((byte)0xFF, 160).ToArray() };
        }
    }

    /// <summary>
    /// Plain grey baseline JPEG pictures (4:2:0) coded with the standard Huffman tables: every
    /// block has a DC difference of 0 and no AC coefficients.
    /// </summary>
    internal static class JpegImage
    {
        /// <summary>
        /// A luma and a chroma table of all 16s.
        /// </summary>
        public static readonly byte[] QuantizationTables = Enumerable.Repeat((byte)16, 128).ToArray();

        private static readonly byte[] HuffmanTables = Hex(
            "0000010501010101010100000000000000000102030405060708090a0b0100030101010101010101010000000000000102030405060708090a0b"
            + "100002010303020403050504040000017d01020300041105122131410613516107227114328191a1082342b1c11552d1f02433627282090a161718191a25262728292a3435363738393a434445464748494a535455565758595a636465666768696a737475767778797a838485868788898a92939495969798999aa2a3a4a5a6a7a8a9aab2b3b4b5b6b7b8b9bac2c3c4c5c6c7c8c9cad2d3d4d5d6d7d8d9dae1e2e3e4e5e6e7e8e9eaf1f2f3f4f5f6f7f8f9fa"
            + "1100020102040403040705040400010277000102031104052131061241510761711322328108144291a1b1c109233352f0156272d10a162434e125f11718191a262728292a35363738393a434445464748494a535455565758595a636465666768696a737475767778797a82838485868788898a92939495969798999aa2a3a4a5a6a7a8a9aab2b3b4b5b6b7b8b9bac2c3c4c5c6c7c8c9cad2d3d4d5d6d7d8d9dae2e3e4e5e6e7e8e9eaf2f3f4f5f6f7f8f9fa");

        /// <summary>
        /// The entropy-coded data: per 16x16 MCU four luma blocks (DC "00", EOB "1010") and two
        /// chroma blocks (DC "00", EOB "00").
        /// </summary>
        public static byte[] Scan(int width, int height)
        {
            var mcus = ((width + 15) / 16) * ((height + 15) / 16);
            return Enumerable.Range(0, mcus).SelectMany(i => new byte[] { 0x28, 0xA2, 0x8A, 0x00 }).ToArray();
        }

        /// <summary>
        /// A whole JFIF picture of the given size.
        /// </summary>
        public static byte[] Picture(int width, int height)
        {
            var jpeg = new MemoryStream();
            Action<int, byte[]> segment = (marker, content) =>
            {
                jpeg.Write(new byte[] { 0xFF, (byte)marker, (byte)((content.Length + 2) >> 8), (byte)(content.Length + 2) }, 0, 4);
                jpeg.Write(content, 0, content.Length);
            };
            jpeg.Write(new byte[] { 0xFF, 0xD8 }, 0, 2);
            segment(0xDB, new byte[] { 0 }.Concat(QuantizationTables.Take(64)).Concat(new byte[] { 1 }).Concat(QuantizationTables.Skip(64)).ToArray());
            segment(0xC0, new byte[] { 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3, 1, 0x22, 0, 2, 0x11, 1, 3, 0x11, 1 });
            segment(0xC4, HuffmanTables);
            segment(0xDA, new byte[] { 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0 });
            var scan = Scan(width, height);
            jpeg.Write(scan, 0, scan.Length);
            jpeg.Write(new byte[] { 0xFF, 0xD9 }, 0, 2);
            return jpeg.ToArray();
        }

        private static byte[] Hex(string text)
        {
            return Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(i * 2, 2), 16)).ToArray();
        }
    }

    /// <summary>
    /// Writes the bits and exp-Golomb codes of an H.264 parameter set or slice and makes a NAL
    /// unit of them (trailing bits, emulation prevention).
    /// </summary>
    internal sealed class BitWriter
    {
        private readonly List<byte> bytes = new List<byte>();
        private int current;
        private int count;

        public void Bits(int value, int bits)
        {
            for (var i = bits - 1; i >= 0; i--)
            {
                current = (current << 1) | ((value >> i) & 1);
                if (++count == 8)
                {
                    bytes.Add((byte)current);
                    current = 0;
                    count = 0;
                }
            }
        }

        public void Golomb(int value)
        {
            var length = 0;
            while ((value + 1) >> length > 1)
            {
                length++;
            }

            Bits(0, length);
            Bits(value + 1, length + 1);
        }

        public void SignedGolomb(int value)
        {
            Golomb(value <= 0 ? -2 * value : (2 * value) - 1);
        }

        public byte[] Nal(int header)
        {
            Bits(1, 1);
            while (count != 0)
            {
                Bits(0, 1);
            }

            var nal = new List<byte> { (byte)header };
            var zeros = 0;
            foreach (var b in bytes)
            {
                if (zeros >= 2 && b <= 3)
                {
                    nal.Add(3);
                    zeros = 0;
                }

                nal.Add(b);
                zeros = b == 0 ? zeros + 1 : 0;
            }

            return nal.ToArray();
        }
    }
}
