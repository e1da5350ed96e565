/*
 * Splits the bytes that arrive on the tunnel's GET connection into interleaved packets and RTSP
 * replies. A message that is not yet complete stays in a growing buffer until the rest arrives.
 * Start builds one receiver per tunnel track, each with a depacketizer and a media clock, and must
 * run before Write, because Packet looks receivers up in that list. Each RTP packet is checked for
 * its version and for sequence gaps, then stripped of header, extension and padding before it goes
 * to its track's depacketizer. Frames that come out before every track is described are queued,
 * and Describe later writes them after the MediaType and configuration frames.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Telvonex.MediaStreaming.RtspClient
{
    /// <summary>
    /// Reads what comes on the tunnel's GET connection after PLAY: interleaved packets
    /// ('$', channel, length) and RTSP replies (to keep-alives and TEARDOWN, skipped). The RTP
    /// packets of each track go to its depacketizer; the frames go to Output, after the
    /// MediaType frame that describes the tracks (and the codec configurations), which is
    /// written as soon as the picture sizes are known.
    /// </summary>
    internal sealed class RtspInterleavedParser : IByteWriteFilter
    {
        /// <summary>
        /// Caps how many frames are held back while some track is still undescribed; past this
        /// count the MediaType frame is written anyway with what is known.
        /// </summary>
        private const int MaxPendingFrames = 300;

        private readonly HttpRtspTunnel tunnel;
        private readonly HttpRtspClientConfiguration configuration;
        private readonly List<MediaFrame> pending = new List<MediaFrame>();
        private List<TrackReceiver> receivers;
        /// <summary>
        /// The first count bytes hold data that has been received but not yet parsed; Write moves
        /// the tail of any unfinished message to the front.
        /// </summary>
        private byte[] buffer = new byte[256 * 1024];
        private int count;
        private bool described;

        public RtspInterleavedParser(HttpRtspTunnel tunnel, HttpRtspClientConfiguration configuration)
        {
            this.tunnel = tunnel;
            this.configuration = configuration;
        }

        public IMediaFrameWriteFilter Output { get; set; }

        public void Start()
        {
            var session = configuration.RtspClientSessionParameters;
            // With a fixed start time for the tracks, as when playing a recording, drift
            // correction is turned off and each clock is anchored at that time; otherwise each
            // clock is anchored at the time of the PLAY reply.
            var drift = session.TrackRtpOltMapping == null ? configuration.ClockDriftSettings : ClockDriftSettings.Inactive;
            receivers = tunnel.Tracks.Select(track => new TrackReceiver
            {
                Channel = track.Channel,
                Depacketizer = RtpDepacketizer.Create(track.Media, new MediaClock(track.Media.ClockRate, track.PlayTimestamp, session.TrackRtpOltMapping ?? tunnel.PlayTime, drift, session.MediaTimeMappingUpdated)),
            }).ToList();
            count = 0;
            pending.Clear();
            described = false;
            Output.Start();
            // Output is started first, so the MediaType frame comes after it; with no tracks at
            // all, All is true and the description is written right here.
            Describe(false);
        }

        public void Stop()
        {
            Output.Stop();
        }

        public void Write(byte[] data, int offset, int length)
        {
            if (count + length > buffer.Length)
            {
                // The buffer grows to at least double its size. Example: with 262144 bytes, 200000
                // held and 100000 arriving, the new size is max(524288, 300000) = 524288.
                Array.Resize(ref buffer, Math.Max(buffer.Length * 2, count + length));
            }

            Buffer.BlockCopy(data, offset, buffer, count, length);
            count += length;
            var position = 0;
            while (position < count)
            {
                var used = Parse(position);
                if (used == 0)
                {
                    break;
                }

                position += used;
            }

            Buffer.BlockCopy(buffer, position, buffer, 0, count - position);
            count -= position;
        }

        /// <summary>
        /// Handles the message at the position; returns its length, or 0 when it is not whole yet.
        /// </summary>
        private int Parse(int position)
        {
            var available = count - position;
            if (buffer[position] == '$')
            {
                if (available < 4)
                {
                    return 0;
                }

                // The payload length is the big-endian 16-bit value after '$' and the channel
                // byte: bytes 0x05 0xDC give 1500, so the whole message takes 1504 bytes.
                var length = (buffer[position + 2] << 8) | buffer[position + 3];
                if (available < 4 + length)
                {
                    return 0;
                }

                Packet(buffer[position + 1], position + 4, length);
                return 4 + length;
            }

            if (buffer[position] == 'R')
            {
                var text = Encoding.ASCII.GetString(buffer, position, Math.Min(available, 4096));
                var end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                // Fewer than 5 bytes cannot show the whole "RTSP/" prefix yet, so they are taken
                // as a possible reply and waited for while no header end is found.
                if (text.StartsWith("RTSP/", StringComparison.Ordinal) || available < 5)
                {
                    if (end < 0)
                    {
                        return available < 4096 ? 0 : Unexpected("An RTSP reply without end.");
                    }

                    var contentLength = Regex.Match(text.Substring(0, end), @"Content-Length:\s*(\d+)", RegexOptions.IgnoreCase);
                    // The reply is skipped, not acted on. Example: a header end at index 120 with
                    // Content-Length: 30 gives 120 + 4 + 30 = 154 bytes.
                    var total = end + 4 + (contentLength.Success ? int.Parse(contentLength.Groups[1].Value, CultureInfo.InvariantCulture) : 0);
                    configuration.Log.Trace("RTSP reply: {0}", text.Substring(0, end));
                    return available < total ? 0 : total;
                }
            }

            return Unexpected("Unexpected data in the stream.");
        }

        private int Unexpected(string message)
        {
            if (!configuration.UseCarelessMode)
            {
                throw new MediaException(message);
            }

            // In careless mode one byte is skipped, so parsing tries again at the next byte until
            // it finds '$' or an RTSP reply.
            return 1;
        }

        private void Packet(int channel, int offset, int length)
        {
            var receiver = receivers.FirstOrDefault(candidate => candidate.Channel == channel);
            if (receiver == null)
            {
                return;
            }

            if (length < 12 || (buffer[offset] >> 6) != 2)
            {
                Unexpected("Not an RTP packet on channel " + channel);
                return;
            }

            var sequence = (ushort)((buffer[offset + 2] << 8) | buffer[offset + 3]);
            var lost = false;
            if (receiver.ExpectedSequence.HasValue)
            {
                // The difference wraps at 16 bits. Expected 65535 and sequence 2 give a gap of 3,
                // since 65535, 0 and 1 are missing. Expected 100 and sequence 99 give 65535, which
                // is at or above 0x8000, so the packet is dropped and ExpectedSequence stays
                // unchanged.
                var gap = (ushort)(sequence - receiver.ExpectedSequence.Value);
                if (gap >= 0x8000)
                {
                    return;
                }

                lost = gap > 0;
                if (gap > configuration.MaxRtpSequenceNumberGap && !configuration.UseCarelessMode)
                {
                    throw new MediaException("{0} RTP packets lost on channel {1}.", gap, channel);
                }
            }

            receiver.ExpectedSequence = (ushort)(sequence + 1);
            var marker = (buffer[offset + 1] & 0x80) != 0;
            var timestamp = (uint)((buffer[offset + 4] << 24) | (buffer[offset + 5] << 16) | (buffer[offset + 6] << 8) | buffer[offset + 7]);
            // The fixed header is followed by 4 bytes per CSRC, whose count is in the low four
            // bits. With the extension bit set, the extension's 4-byte header and its length in
            // 32-bit words (bytes 2 and 3) are skipped too.
            var header = 12 + (4 * (buffer[offset] & 0x0F));
            if ((buffer[offset] & 0x10) != 0 && length >= header + 4)
            {
                header += 4 + (4 * ((buffer[offset + header + 2] << 8) | buffer[offset + header + 3]));
            }

            // With the padding bit set, the packet's last byte counts the padding bytes to cut
            // from the end of the payload.
            var padding = (buffer[offset] & 0x20) != 0 ? buffer[offset + length - 1] : 0;
            receiver.Depacketizer.Add(buffer, offset + header, length - header - padding, timestamp, marker, lost);
            foreach (var frame in receiver.Depacketizer.Frames)
            {
                if (described)
                {
                    Output.Write(frame);
                }
                else
                {
                    pending.Add(frame);
                    Describe(pending.Count > MaxPendingFrames);
                }
            }

            receiver.Depacketizer.Frames.Clear();
        }

        private void Describe(bool force)
        {
            // Waits until every depacketizer can describe its track, unless the queue of held
            // frames has grown too long.
            if (!force && !receivers.All(receiver => receiver.Depacketizer.IsDescribed))
            {
                return;
            }

            described = true;
            Output.Write(new MediaTypeFrame(new TelvonexMediaTypeArray(receivers.Select(receiver => receiver.Depacketizer.MediaType).ToArray())));
            foreach (var configurationFrame in receivers.Select(receiver => receiver.Depacketizer.Configuration).Where(frame => frame != null))
            {
                Output.Write(configurationFrame);
            }

            foreach (var frame in pending)
            {
                Output.Write(frame);
            }

            pending.Clear();
        }

        private sealed class TrackReceiver
        {
            public int Channel { get; set; }

            public ushort? ExpectedSequence { get; set; }

            public RtpDepacketizer Depacketizer { get; set; }
        }
    }
}
