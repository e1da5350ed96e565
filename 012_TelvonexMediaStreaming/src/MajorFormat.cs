using System;
using System.Globalization;

namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// What a media frame holds. The values are stored in recording and index files, so they
    /// must never be renumbered. Where the code names one thing in two spellings, both names
    /// share one value.
    /// </summary>
    public enum MajorFormat
    {
        Unknown = 0,
        MediaType = 1,
        Configuration = 2,
        Control = Configuration,
        Video = 3,
        Audio = 4,
        Metadata = 5,
        MetaData = Metadata,
        EndOfStream = 6,
        Eos = EndOfStream,
        VideoHeader = 7,
        Text = 8,
        Application = 9,
        DataFrame = 10,
        StorageContext = 11,
        Subtitle = 12,
        RawVideoRgb24 = 13,
        Scte35 = 14,
        Jpeg = 15,
        H264IFrame = 16,
        Status = 17,
    }

    public static class MajorFormatDescription
    {
        /// <summary>
        /// The name of the format for messages, e.g. "Video", or "Undefined (99)" for a value
        /// that has no name.
        /// </summary>
        public static string GetDescription(MajorFormat majorFormat)
        {
            return Enum.IsDefined(typeof(MajorFormat), majorFormat)
                ? majorFormat.ToString()
                : string.Format(CultureInfo.InvariantCulture, "Undefined ({0})", (int)majorFormat);
        }
    }
}
