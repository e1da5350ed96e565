using System;
using System.Globalization;

namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// One unit of a media stream: a video or audio frame, the stream's media type, a codec
    /// configuration, metadata, or the end of the stream.
    /// </summary>
    public class MediaFrame
    {
        private readonly byte[] data;

        public MediaFrame(MajorFormat majorFormat, bool isSyncPoint, bool preRoll, DateTime startTime, byte[] data)
            : this(majorFormat, isSyncPoint, preRoll, startTime, data, DigitalSignatureResult.Unknown)
        {
        }

        public MediaFrame(MajorFormat majorFormat, bool isSyncPoint, bool preRoll, DateTime startTime, byte[] data, DigitalSignatureResult digitalSignatureValidity)
        {
            MajorFormat = majorFormat;
            IsSyncPoint = isSyncPoint;
            PreRoll = preRoll;
            StartTime = startTime;
            this.data = data ?? new byte[0];
            DigitalSignatureValidity = digitalSignatureValidity;
        }

        public MajorFormat MajorFormat { get; }

        /// <summary>
        /// True for a frame that decodes on its own (a key frame), from which a stream can start.
        /// </summary>
        public bool IsSyncPoint { get; }

        /// <summary>
        /// True for a frame that is only needed to decode later frames and is not to be shown.
        /// </summary>
        public bool PreRoll { get; }

        public DateTime StartTime { get; }

        public DigitalSignatureResult DigitalSignatureValidity { get; }

        /// <summary>
        /// True when parts of the frame were lost on the way (its data is cut short).
        /// </summary>
        public bool IsIncomplete { get; internal set; }

        /// <summary>
        /// True when the frame's data could not be made into a usable frame.
        /// </summary>
        public bool IsInvalid { get; internal set; }

        /// <summary>
        /// Why the stream ended, for an end-of-stream frame.
        /// </summary>
        public EndOfStreamDescription EndOfStreamDescription =>
            MajorFormat == MajorFormat.EndOfStream && data.Length >= 4 ? (EndOfStreamDescription)BitConverter.ToInt32(data, 0) : EndOfStreamDescription.Default;

        public static MediaFrame CreateEndOfStreamFrame()
        {
            return CreateEndOfStreamFrame(EndOfStreamDescription.Default);
        }

        public static MediaFrame CreateEndOfStreamFrame(EndOfStreamDescription description)
        {
            return new MediaFrame(MajorFormat.EndOfStream, false, false, DateTime.MinValue, BitConverter.GetBytes((int)description));
        }

        public byte[] GetData()
        {
            return data;
        }

        public override string ToString()
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0} {1:yyyy-MM-dd HH:mm:ss.fffffff} {2} bytes{3}",
                MajorFormatDescription.GetDescription(MajorFormat),
                StartTime,
                data.Length,
                IsSyncPoint ? " sync point" : string.Empty);
        }
    }
}
