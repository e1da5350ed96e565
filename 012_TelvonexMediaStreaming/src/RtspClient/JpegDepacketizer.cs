/*
 * Rebuilds complete JPEG files from the RTP packets of one track. Add parses each packet's 8-byte
 * JPEG header and any restart or quantization header, then appends the scan data to a buffer.
 * Flush runs on the marker bit or on a new timestamp and emits one video frame. Values from the
 * latest packet's header (type, Q, size, restart interval) are kept in fields, and ToJfif uses
 * them to write the headers in front of the buffered scan. A picture whose tables or type cannot
 * be described is emitted as bare scan data marked invalid.
 */
using System;
using System.IO;
using System.Linq;
using Telvonex.MediaStreaming.Protocols.Rtsp;

namespace Telvonex.MediaStreaming.RtspClient
{
    /// <summary>
    /// JPEG over RTP (RFC 2435): the fragments of a picture (up to the marker bit) are put
    /// together by their offsets and get back the JFIF headers that the RTP JPEG header stands
    /// for: quantization tables (sent in band for Q 128-255, else made from Q as in the RFC's
    /// appendix A), the frame header of type 0 (4:2:2) or 1 (4:2:0), the standard Huffman
    /// tables and the restart interval. Every picture is a sync point.
    /// </summary>
    internal sealed class JpegDepacketizer : RtpDepacketizer
    {
        /// <summary>
        /// These three tables are read only by MakeTables; Hex turns each into bytes once.
        /// </summary>
        private static readonly byte[] ZigZag = Hex("000108100902030a11182019120b04050c131a21283029221b140d06070e151c232a313839322b241d160f171e252c333a3b342d261f272e353c3d362f373e3f");
        private static readonly byte[] LumaQuantizer = Hex("100b0a101828333d0c0c0e131a3a3c370e0d1018283945380e11161d3357503e12162538446d674d182337405168715c31404e5767797865485c5f6270646763");
        private static readonly byte[] ChromaQuantizer = Hex("1112182f6363636312151a4263636363181a3863636363632f426363636363636363636363636363636363636363636363636363636363636363636363636363");

        /// <summary>
        /// The content of a DHT segment with the four standard tables (ITU-T T.81 annex K.3).
        /// </summary>
        private static readonly byte[] HuffmanTables = Hex(
            "0000010501010101010100000000000000000102030405060708090a0b0100030101010101010101010000000000000102030405060708090a0b"
            + "100002010303020403050504040000017d01020300041105122131410613516107227114328191a1082342b1c11552d1f02433627282090a161718191a25262728292a3435363738393a434445464748494a535455565758595a636465666768696a737475767778797a838485868788898a92939495969798999aa2a3a4a5a6a7a8a9aab2b3b4b5b6b7b8b9bac2c3c4c5c6c7c8c9cad2d3d4d5d6d7d8d9dae1e2e3e4e5e6e7e8e9eaf1f2f3f4f5f6f7f8f9fa"
            + "1100020102040403040705040400010277000102031104052131061241510761711322328108144291a1b1c109233352f0156272d10a162434e125f11718191a262728292a35363738393a434445464748494a535455565758595a636465666768696a737475767778797a82838485868788898a92939495969798999aa2a3a4a5a6a7a8a9aab2b3b4b5b6b7b8b9bac2c3c4c5c6c7c8c9cad2d3d4d5d6d7d8d9dae2e3e4e5e6e7e8e9eaf2f3f4f5f6f7f8f9fa");

        private readonly MemoryStream scan = new MemoryStream();
        private int width;
        private int height;
        private bool started;
        private uint timestamp;
        private int type;
        private int quality;
        private int restartInterval;
        private byte[] quantizationTables;
        private bool incomplete;

        public JpegDepacketizer(MediaDescription media, MediaClock clock)
            : base(clock)
        {
            // Starting from the SDP size lets IsDescribed be true before the first packet; each
            // packet's header then replaces it.
            width = media.Width;
            height = media.Height;
        }

        public override TelvonexMediaType MediaType => new TelvonexMediaType(VideoEncoding.Jpeg, width, height);

        public override bool IsDescribed => width > 0 && height > 0;

        public override void Add(byte[] payload, int offset, int count, uint packetTimestamp, bool marker, bool lost)
        {
            // A new timestamp while a picture is open means its marker packet never came, so that
            // picture is emitted as incomplete before this packet starts the next one.
            if (started && packetTimestamp != timestamp)
            {
                incomplete = true;
                Flush();
            }

            incomplete |= lost;
            // Shorter payloads cannot hold the main JPEG header and are dropped, though a loss
            // they report still marks the current picture.
            if (count < 8)
            {
                return;
            }

            // The fragment offset is the 24 bits in bytes 1-3; byte 0 is not read.
            var fragmentOffset = (payload[offset + 1] << 16) | (payload[offset + 2] << 8) | payload[offset + 3];
            type = payload[offset + 4];
            quality = payload[offset + 5];
            // The size travels in units of 8 pixels: a byte of 80 gives 640.
            width = payload[offset + 6] * 8;
            height = payload[offset + 7] * 8;
            var position = offset + 8;
            restartInterval = 0;
            // Types 64-127 add a 4-byte restart header whose first two bytes are the interval.
            // Subtracting 64 leaves the base type, and only 0 or 1 gets headers from ToJfif.
            if (type >= 64 && type < 128)
            {
                restartInterval = (payload[position] << 8) | payload[position + 1];
                type -= 64;
                position += 4;
            }

            // In-band tables are read only from the first fragment: two bytes are skipped, then
            // comes a 16-bit length, then that many table bytes.
            if (quality >= 128 && fragmentOffset == 0)
            {
                var length = (payload[position + 2] << 8) | payload[position + 3];
                quantizationTables = new byte[length];
                Buffer.BlockCopy(payload, position + 4, quantizationTables, 0, length);
                position += 4 + length;
            }

            if (fragmentOffset == 0)
            {
                scan.SetLength(0);
            }
            else if (fragmentOffset != scan.Length)
            {
                incomplete = true;
            }

            started = true;
            timestamp = packetTimestamp;
            // Appends everything after the headers up to the payload's end.
            scan.Write(payload, position, offset + count - position);
            if (marker)
            {
                Flush();
            }
        }

        private static byte[] Hex(string text)
        {
            return Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(i * 2, 2), 16)).ToArray();
        }

        /// <summary>
        /// The luma and chroma tables for a Q of 1-99 (RFC 2435 appendix A), in zigzag order.
        /// </summary>
        private static byte[] MakeTables(int q)
        {
            // Q is clamped to 1-99. A Q of 50 gives a scale of 100 (base values kept), 25 gives
            // 200 (doubled) and 75 gives 50 (halved). The result is rounded by the +50 and held in
            // 1-255, luma values first, then chroma.
            var factor = Math.Max(1, Math.Min(99, q));
            var scale = factor < 50 ? 5000 / factor : 200 - (factor * 2);
            return LumaQuantizer.Concat(ChromaQuantizer)
                .Select((value, i) => (byte)Math.Max(1, Math.Min(255, ((i < 64 ? LumaQuantizer : ChromaQuantizer)[ZigZag[i % 64]] * scale + 50) / 100)))
                .ToArray();
        }

        private void Flush()
        {
            started = false;
            // For Q 128-255 the last in-band tables are used; they are null until a first fragment
            // carrying them has arrived.
            var tables = quality >= 128 ? quantizationTables : MakeTables(quality);
            if (scan.Length > 0)
            {
                // Without 64 table bytes, or with a type other than 0 or 1, no headers are built,
                // so the bare scan is emitted and flagged invalid.
                var invalid = tables == null || tables.Length < 64 || type > 1;
                Emit(MajorFormat.Video, true, timestamp, invalid ? scan.ToArray() : ToJfif(tables), incomplete, invalid);
            }

            // Resetting here gives the next picture an empty buffer and a clear incomplete flag
            // even when nothing was emitted.
            scan.SetLength(0);
            incomplete = false;
        }

        private byte[] ToJfif(byte[] tables)
        {
            var jpeg = new MemoryStream();
            Action<int, byte[]> segment = (marker, content) =>
            {
                // Each segment's length counts its own two bytes plus the content, high byte
                // first.
                jpeg.Write(new byte[] { 0xFF, (byte)marker, (byte)((content.Length + 2) >> 8), (byte)(content.Length + 2) }, 0, 4);
                jpeg.Write(content, 0, content.Length);
            };
            jpeg.Write(new byte[] { 0xFF, 0xD8 }, 0, 2);
            // With 128 table bytes the chroma table is the second 64; with only 64 bytes, both DQT
            // entries use the same table.
            var chroma = tables.Length >= 128 ? 64 : 0;
            segment(0xDB, new byte[] { 0 }.Concat(tables.Take(64)).Concat(new byte[] { 1 }).Concat(tables.Skip(chroma).Take(64)).ToArray());
            // Frame header: 8-bit precision, height, width and three components. The first
            // component's sampling is 0x21 for type 0 and 0x22 for type 1; both chroma components
            // use 0x11 and share quantization table 1.
            segment(0xC0, new byte[] { 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3, 1, (byte)(type == 0 ? 0x21 : 0x22), 0, 2, 0x11, 1, 3, 0x11, 1 });
            segment(0xC4, HuffmanTables);
            if (restartInterval > 0)
            {
                segment(0xDD, new[] { (byte)(restartInterval >> 8), (byte)restartInterval });
            }

            // Scan header: luma uses Huffman tables 0, the two chroma components use tables 1,
            // over coefficients 0 to 63.
            segment(0xDA, new byte[] { 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0 });
            scan.WriteTo(jpeg);
            var data = scan.ToArray();
            // An end-of-image marker is added only if the scan does not already end with one.
            if (data.Length < 2 || data[data.Length - 2] != 0xFF || data[data.Length - 1] != 0xD9)
            {
                jpeg.Write(new byte[] { 0xFF, 0xD9 }, 0, 2);
            }

            return jpeg.ToArray();
        }
    }
}
