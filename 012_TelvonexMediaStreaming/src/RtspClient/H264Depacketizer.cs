/*
 * Rebuilds H.264 access units from RTP payloads and hands each one to the base class through Emit.
 * Add is called once per packet, in order. It splits each payload into NAL units, writes each unit
 * after a four-byte start code into a shared buffer, and flushes that buffer on the marker bit or
 * when the RTP time changes. Per-unit flags (IDR seen, packet lost, data malformed) build up
 * between flushes and are cleared by Flush. The first SPS and PPS seen, from the SDP or the
 * stream, are kept for the Configuration frame, and that SPS also gives the picture size when the
 * SDP did not.
 */
using System;
using System.IO;
using Telvonex.MediaStreaming.Protocols.Rtsp;

namespace Telvonex.MediaStreaming.RtspClient
{
    /// <summary>
    /// H.264 over RTP (RFC 6184): single NAL units, STAP-A and FU-A packets make the NAL units
    /// of an access unit, which ends with the marker bit or a new RTP time. A frame holds the
    /// access unit in Annex B form and is a sync point when it holds an IDR picture. The
    /// sequence and picture parameter sets (from the SDP, else the first in the stream) make
    /// the Configuration frame; the picture size comes from the SDP or the SPS.
    /// </summary>
    internal sealed class H264Depacketizer : RtpDepacketizer
    {
        private static readonly byte[] StartCode = { 0, 0, 0, 1 };

        /// <summary>
        /// Collects the NAL units of the current access unit. Flush empties it, and it is reused
        /// for the next unit.
        /// </summary>
        private readonly MemoryStream accessUnit = new MemoryStream();
        /// <summary>
        /// Holds the FU-A NAL unit being reassembled, or null when no start fragment is pending. A
        /// non-null value at a timestamp change means the unit was cut short.
        /// </summary>
        private MemoryStream fragment;
        private bool started;
        private uint timestamp;
        private bool idr;
        private bool incomplete;
        /// <summary>
        /// Set for payloads that could not be parsed: an unknown packet type, a truncated STAP-A,
        /// an FU-A without its start, or an unreadable SPS.
        /// </summary>
        private bool invalid;
        private byte[] sps;
        private byte[] pps;
        private int width;
        private int height;

        public H264Depacketizer(MediaDescription media, MediaClock clock)
            : base(clock)
        {
            width = media.Width;
            height = media.Height;
            string parameterSets;
            // sprop-parameter-sets is a comma-separated list of base64 NAL units, and entries that
            // are not valid base64 are skipped. Width and height are set first, so an SDP size is
            // not replaced by the SPS.
            if (media.Format.TryGetValue("sprop-parameter-sets", out parameterSets))
            {
                foreach (var parameterSet in parameterSets.Split(','))
                {
                    try
                    {
                        SetParameterSet(Convert.FromBase64String(parameterSet.Trim()));
                    }
                    catch (FormatException)
                    {
                    }
                }
            }
        }

        public override TelvonexMediaType MediaType => new TelvonexMediaType(VideoEncoding.H264, width, height);

        /// <summary>
        /// True only when both dimensions are positive. A -1 from an unparsable SDP size therefore
        /// still lets the SPS supply the size.
        /// </summary>
        public override bool IsDescribed => width > 0 && height > 0;

        /// <summary>
        /// Built on each read as SPS then PPS, each after a start code. It is null until both are
        /// known.
        /// </summary>
        public override MediaFrame Configuration
        {
            get
            {
                if (sps == null || pps == null)
                {
                    return null;
                }

                var data = new MemoryStream();
                foreach (var nal in new[] { sps, pps })
                {
                    data.Write(StartCode, 0, StartCode.Length);
                    data.Write(nal, 0, nal.Length);
                }

                return new MediaFrame(MajorFormat.Configuration, false, false, DateTime.MinValue, data.ToArray());
            }
        }

        public override void Add(byte[] payload, int offset, int count, uint packetTimestamp, bool marker, bool lost)
        {
            // A new RTP time with data still buffered means the previous unit's marker packet
            // never arrived. That unit is flushed with markerMissed set.
            if (started && packetTimestamp != timestamp)
            {
                Flush(true);
            }

            started = true;
            timestamp = packetTimestamp;
            // Loss sticks until the next flush, so one lost packet marks the whole access unit.
            incomplete |= lost;
            if (count < 1)
            {
                return;
            }

            // The low five bits of the first byte give the packet type: 1 to 23 are single NAL
            // units, 24 is STAP-A and 28 is FU-A. Anything else, or an FU-A shorter than two
            // bytes, marks the unit invalid.
            var type = payload[offset] & 0x1F;
            if (type >= 1 && type <= 23)
            {
                AddNal(payload, offset, count);
            }
            else if (type == 24)
            {
                // In a STAP-A, each NAL unit after the one-byte header is prefixed by a two-byte
                // big-endian size. For example, bytes 00 05 are followed by five NAL bytes. A size
                // that runs past the payload stops the loop and marks the unit invalid, but NAL
                // units already added are kept.
                for (var position = offset + 1; position + 2 <= offset + count;)
                {
                    var size = (payload[position] << 8) | payload[position + 1];
                    position += 2;
                    if (position + size > offset + count)
                    {
                        invalid = true;
                        break;
                    }

                    AddNal(payload, position, size);
                    position += size;
                }
            }
            else if (type == 28 && count >= 2)
            {
                AddFragment(payload, offset, count, lost);
            }
            else
            {
                invalid = true;
            }

            // The marker ends the access unit here, so the next packet's timestamp check finds
            // nothing buffered.
            if (marker)
            {
                Flush(false);
            }
        }

        private void AddFragment(byte[] payload, int offset, int count, bool lost)
        {
            // In the FU header, bit 0x80 marks the first fragment and bit 0x40 the last. The low
            // five bits are the original NAL type.
            var header = payload[offset + 1];
            if ((header & 0x80) != 0)
            {
                fragment = new MemoryStream();
                // The NAL header takes the forbidden and NRI bits (0xE0) from the FU indicator and
                // the type from the FU header. For example, indicator 0x7C and header 0x85 give
                // 0x65, an IDR slice.
                fragment.WriteByte((byte)((payload[offset] & 0xE0) | (header & 0x1F)));
            }
            else if (lost)
            {
                // A loss before a middle or last fragment means bytes are missing. The partial
                // unit is dropped, and its remaining fragments are marked invalid.
                fragment = null;
            }

            if (fragment == null)
            {
                invalid = true;
                return;
            }

            fragment.Write(payload, offset + 2, count - 2);
            // On the end bit, the reassembled unit is added like a single NAL unit.
            if ((header & 0x40) != 0)
            {
                var nal = fragment.ToArray();
                fragment = null;
                AddNal(nal, 0, nal.Length);
            }
        }

        private void AddNal(byte[] data, int offset, int count)
        {
            if (count < 1)
            {
                return;
            }

            var type = data[offset] & 0x1F;
            // Type 5 is an IDR slice, which makes the emitted frame a sync point.
            idr |= type == 5;
            if (type == 7 || type == 8)
            {
                // Types 7 (SPS) and 8 (PPS) are copied out of the payload array before being kept.
                // They are still written into the access unit.
                var nal = new byte[count];
                Buffer.BlockCopy(data, offset, nal, 0, count);
                SetParameterSet(nal);
            }

            accessUnit.Write(StartCode, 0, StartCode.Length);
            accessUnit.Write(data, offset, count);
        }

        private void SetParameterSet(byte[] nal)
        {
            if (nal.Length == 0)
            {
                return;
            }

            // Only the first PPS and the first SPS are kept; later ones do not replace them.
            if ((nal[0] & 0x1F) == 8)
            {
                pps = pps ?? nal;
                return;
            }

            if ((nal[0] & 0x1F) == 7 && sps == null)
            {
                sps = nal;
                // The size is read from the SPS only when the SDP gave none.
                if (!IsDescribed)
                {
                    ReadSize(nal);
                }
            }
        }

        /// <summary>
        /// Reads the picture size from a sequence parameter set (ITU-T H.264 7.3.2.1.1).
        /// </summary>
        private void ReadSize(byte[] nal)
        {
            try
            {
                // The reader starts past the NAL header byte, so the first eight bits are
                // profile_idc. The next sixteen are the constraint flags and level_idc, followed
                // by the SPS id.
                var reader = new BitReader(nal);
                var profile = reader.Bits(8);
                reader.Bits(16);
                reader.Golomb();
                var chromaFormat = 1;
                // These profiles carry chroma format, bit depths and scaling matrices in the SPS.
                // Other profiles imply chroma format 1 (4:2:0).
                if (profile == 100 || profile == 110 || profile == 122 || profile == 244 || profile == 44 || profile == 83 || profile == 86 || profile == 118 || profile == 128 || profile == 138 || profile == 139 || profile == 134 || profile == 135)
                {
                    chromaFormat = reader.Golomb();
                    if (chromaFormat == 3)
                    {
                        reader.Bits(1);
                    }

                    reader.Golomb();
                    reader.Golomb();
                    reader.Bits(1);
                    if (reader.Bits(1) == 1)
                    {
                        // Scaling lists are parsed only to skip their bits. There are 8 lists, or
                        // 12 for chroma format 3; the first six have 16 entries and the rest have
                        // 64.
                        for (var i = 0; i < (chromaFormat == 3 ? 12 : 8); i++)
                        {
                            if (reader.Bits(1) == 1)
                            {
                                for (int j = 0, last = 8, next = 8; j < (i < 6 ? 16 : 64) && next != 0; j++)
                                {
                                    // Each delta is added modulo 256 to the last scale, and a
                                    // result of 0 ends the list early. For example, last 8 with
                                    // delta -8 gives 0.
                                    next = (last + reader.SignedGolomb() + 256) % 256;
                                    last = next == 0 ? last : next;
                                }
                            }
                        }
                    }
                }

                reader.Golomb();
                // Picture order count type 0 has one more field, type 1 has a cycle of offsets,
                // and type 2 has none.
                var pictureOrderCountType = reader.Golomb();
                if (pictureOrderCountType == 0)
                {
                    reader.Golomb();
                }
                else if (pictureOrderCountType == 1)
                {
                    reader.Bits(1);
                    reader.SignedGolomb();
                    reader.SignedGolomb();
                    for (var cycle = reader.Golomb(); cycle > 0; cycle--)
                    {
                        reader.SignedGolomb();
                    }
                }

                reader.Golomb();
                reader.Bits(1);
                // Both sizes are coded minus one, in 16-pixel macroblocks. When frame_mbs_only is
                // 0, a map unit is a pair of macroblock rows, which is why the height uses the
                // factor (2 - frameMacroblocksOnly).
                var widthInMacroblocks = reader.Golomb() + 1;
                var heightInMapUnits = reader.Golomb() + 1;
                var frameMacroblocksOnly = reader.Bits(1);
                if (frameMacroblocksOnly == 0)
                {
                    reader.Bits(1);
                }

                reader.Bits(1);
                int left = 0, right = 0, top = 0, bottom = 0;
                if (reader.Bits(1) == 1)
                {
                    left = reader.Golomb();
                    right = reader.Golomb();
                    top = reader.Golomb();
                    bottom = reader.Golomb();
                }

                // Crop offsets are in chroma units: 2 pixels across for formats 1 and 2, and 2
                // lines down for format 1, doubled for field coding. For example, width code 119
                // gives 120*16 = 1920, and height code 67 gives 68*16 = 1088. A bottom crop of 4
                // then removes 8 lines, leaving 1080.
                var cropX = chromaFormat == 1 || chromaFormat == 2 ? 2 : 1;
                var cropY = (chromaFormat == 1 ? 2 : 1) * (2 - frameMacroblocksOnly);
                width = (widthInMacroblocks * 16) - ((left + right) * cropX);
                height = ((2 - frameMacroblocksOnly) * heightInMapUnits * 16) - ((top + bottom) * cropY);
            }
            catch (IndexOutOfRangeException)
            {
                // Reading past the end of a short SPS lands here. Width and height are assigned
                // only at the end, so they keep their earlier values.
                invalid = true;
            }
        }

        /// <summary>
        /// Emits the buffered unit, if there is one, and clears all per-unit state, including a
        /// half-built FU-A.
        /// </summary>
        private void Flush(bool markerMissed)
        {
            if (accessUnit.Length > 0)
            {
                // A unit is incomplete when a packet was lost, or when the timestamp changed while
                // an FU-A was still open. A missing marker alone does not make it incomplete.
                Emit(MajorFormat.Video, idr, timestamp, accessUnit.ToArray(), incomplete || markerMissed && fragment != null, invalid);
            }

            accessUnit.SetLength(0);
            fragment = null;
            idr = false;
            incomplete = false;
            invalid = false;
        }

        /// <summary>
        /// Reads bits and exp-Golomb codes from a NAL unit, skipping emulation prevention bytes.
        /// </summary>
        private sealed class BitReader
        {
            private readonly byte[] data;
            /// <summary>
            /// This is the bit position in data. It starts at 8 so that the one-byte NAL header is
            /// skipped.
            /// </summary>
            private int bit = 8;
            private int zeros;

            public BitReader(byte[] nal)
            {
                var rbsp = new MemoryStream();
                foreach (var b in nal)
                {
                    // Two zero bytes followed by 0x03 form an emulation prevention byte, which is
                    // dropped. For example, 00 00 03 01 becomes 00 00 01.
                    if (zeros >= 2 && b == 3)
                    {
                        zeros = 0;
                        continue;
                    }

                    zeros = b == 0 ? zeros + 1 : 0;
                    rbsp.WriteByte(b);
                }

                data = rbsp.ToArray();
            }

            public int Bits(int count)
            {
                var value = 0;
                for (var i = 0; i < count; i++, bit++)
                {
                    value = (value << 1) | ((data[bit / 8] >> (7 - (bit % 8))) & 1);
                }

                return value;
            }

            /// <summary>
            /// An unsigned exp-Golomb code is n leading zeros, a one, then n bits. For example, "1"
            /// is 0, "010" is 1, "011" is 2 and "00100" is 3.
            /// </summary>
            public int Golomb()
            {
                var leadingZeros = 0;
                while (Bits(1) == 0)
                {
                    leadingZeros++;
                }

                return (1 << leadingZeros) - 1 + Bits(leadingZeros);
            }

            /// <summary>
            /// Maps code k to (k+1)/2 when k is odd and to -k/2 when it is even. So 1, 2, 3 and 4
            /// become 1, -1, 2 and -2.
            /// </summary>
            public int SignedGolomb()
            {
                var code = Golomb();
                return (code & 1) == 1 ? (code + 1) / 2 : -(code / 2);
            }
        }
    }
}
