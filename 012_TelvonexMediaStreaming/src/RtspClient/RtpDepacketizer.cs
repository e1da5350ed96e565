using System;
using System.Collections.Generic;
using Telvonex.MediaStreaming.Protocols.Rtsp;

namespace Telvonex.MediaStreaming.RtspClient
{
    /// <summary>
    /// Makes media frames of the RTP payloads of one track. Frames made are collected in
    /// Frames until the parser takes them.
    /// </summary>
    internal abstract class RtpDepacketizer
    {
        protected RtpDepacketizer(MediaClock clock)
        {
            Clock = clock;
        }

        public List<MediaFrame> Frames { get; } = new List<MediaFrame>();

        /// <summary>
        /// The track's entry in the MediaType frame; null for a track that has none (metadata).
        /// </summary>
        public virtual TelvonexMediaType MediaType => null;

        /// <summary>
        /// False while something the MediaType frame needs (the picture size) is not known yet.
        /// </summary>
        public virtual bool IsDescribed => true;

        /// <summary>
        /// The codec configuration to write after the MediaType frame, or null.
        /// </summary>
        public virtual MediaFrame Configuration => null;

        protected MediaClock Clock { get; }

        /// <summary>
        /// The depacketizer for a track's encoding; null when the encoding is not supported.
        /// </summary>
        public static RtpDepacketizer Create(MediaDescription media, MediaClock clock)
        {
            switch ((media.EncodingName ?? string.Empty).ToUpperInvariant())
            {
                case "H264":
                    return new H264Depacketizer(media, clock);
                case "JPEG":
                    return new JpegDepacketizer(media, clock);
                case "PCMU":
                case "PCMA":
                    return new WholeFrameDepacketizer(clock, MajorFormat.Audio, AudioEncoding.G711);
                case "G726-16":
                case "G726-24":
                case "G726-32":
                case "G726-40":
                    return new WholeFrameDepacketizer(clock, MajorFormat.Audio, AudioEncoding.G726);
                case "L16":
                    return new WholeFrameDepacketizer(clock, MajorFormat.Audio, AudioEncoding.Pcm);
                case "MPEG4-GENERIC":
                    return media.Media == "audio" ? new WholeFrameDepacketizer(clock, MajorFormat.Audio, AudioEncoding.Aac) : null;
                default:
                    return media.Media == "application" && media.EncodingName != null && media.EncodingName.IndexOf("metadata", StringComparison.OrdinalIgnoreCase) >= 0
                        ? new WholeFrameDepacketizer(clock, MajorFormat.Metadata, AudioEncoding.None)
                        : null;
            }
        }

        /// <summary>
        /// Takes the payload of one RTP packet; lost is true when packets before it are missing.
        /// </summary>
        public abstract void Add(byte[] payload, int offset, int count, uint timestamp, bool marker, bool lost);

        protected void Emit(MajorFormat majorFormat, bool isSyncPoint, uint timestamp, byte[] data, bool incomplete, bool invalid)
        {
            Frames.Add(new MediaFrame(majorFormat, isSyncPoint, false, Clock.ToTime(timestamp), data) { IsIncomplete = incomplete, IsInvalid = invalid });
        }
    }

    /// <summary>
    /// Audio, where each packet is a frame (an AAC packet loses its AU headers), and metadata,
    /// where the packets up to the one with the marker bit make a frame.
    /// </summary>
    internal sealed class WholeFrameDepacketizer : RtpDepacketizer
    {
        private readonly MajorFormat majorFormat;
        private readonly AudioEncoding audioEncoding;
        private readonly List<byte> data = new List<byte>();
        private bool incomplete;

        public WholeFrameDepacketizer(MediaClock clock, MajorFormat majorFormat, AudioEncoding audioEncoding)
            : base(clock)
        {
            this.majorFormat = majorFormat;
            this.audioEncoding = audioEncoding;
        }

        public override TelvonexMediaType MediaType => majorFormat == MajorFormat.Audio ? new TelvonexMediaType(audioEncoding) : null;

        public override void Add(byte[] payload, int offset, int count, uint timestamp, bool marker, bool lost)
        {
            if (audioEncoding == AudioEncoding.Aac && count >= 2)
            {
                var headerBytes = 2 + ((((payload[offset] << 8) | payload[offset + 1]) + 7) / 8);
                offset += headerBytes;
                count -= headerBytes;
            }

            incomplete |= lost;
            data.AddRange(new ArraySegment<byte>(payload, offset, Math.Max(count, 0)));
            if (majorFormat == MajorFormat.Audio || marker)
            {
                Emit(majorFormat, true, timestamp, data.ToArray(), incomplete, count < 0);
                data.Clear();
                incomplete = false;
            }
        }
    }
}
