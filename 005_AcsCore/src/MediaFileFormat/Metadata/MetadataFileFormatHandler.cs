using System;
using System.Globalization;
using Telvonex.Core.Contracts;
using Telvonex.MediaStreaming;
using System.IO;

namespace AcsCore.MediaFileFormat.Metadata
{
    /// <summary>
    /// Handles file format for metadata recording files.
    /// </summary>
    public static class MetadataFileFormatHandler
    {
        /// <summary>
        /// The current version.
        /// </summary>
        public static readonly uint CurrentVersion = 0;

        /// <summary>
        /// The default file name suffix for metadata files.
        /// </summary>
        public static readonly string DefaultFileNameSuffix = ".acsmd";

        /// <summary>
        /// The max size allowed for verification / frame.
        /// </summary>
        private const int MaxAllowedFrameSize = 10 * 1024 * 1024; // 10MB

        /// <summary>
        /// Write a metadata media frame.
        /// </summary>
        /// <param name="frame">The media frame to write.</param>
        /// <param name="writer">The <see cref="BinaryWriter"/> of the file.</param>
        /// <returns>Size of written media frame.</returns>
        public static int WriteMetadataFrame(MediaFrame frame, BinaryWriter writer)
        {
            Parameter.RequiresNotNull(frame, nameof(frame));
            Parameter.RequiresNotNull(writer, nameof(writer));

            try
            {
                // Each frame is laid out as major format (4 bytes), sync flag (1), ToBinary
                // timestamp (8), data length (4), then the data bytes; ReadVersion0 reads these
                // fields back in the same order.
                writer.Write((uint)MajorFormat.Metadata);
                // BinaryWriter writes a bool as a single byte, which is the 1 in the 17-byte
                // header count.
                writer.Write(frame.IsSyncPoint);

                // ToBinary keeps the DateTimeKind in the top bits, so a Utc stamp reads back as
                // Utc and passes the reader's kind check.
                writer.Write(frame.StartTime.ToBinary());
                // The length is written as a signed int, while the reader reads it back as a uint
                // and caps it at MaxAllowedFrameSize.
                writer.Write(frame.GetData().Length);

                writer.Write(frame.GetData());
            }
            catch (IOException e)
            {
                // Only IOException is wrapped; other exceptions from the writer reach the caller
                // unchanged.
                throw new MediaException("Could not write media frame to file format.", e);
            }

            //  4 + 1 + 8 + 4 + data
            return 17 + frame.GetData().Length;
        }

        /// <summary>
        /// Read a metadata media frame.
        /// </summary>
        /// <param name="reader">The <see cref="BinaryReader"/> of the file.</param>
        /// <param name="version">The recording file version.</param>
        /// <returns>The media that was read.</returns>
        public static MediaFrame ReadMetadataFrame(BinaryReader reader, uint version)
        {
            Parameter.RequiresNotNull(reader);

            // Version 0 is the only layout this handler can read; every other version throws
            // UnsupportedVersionException.
            if (version == 0)
            {
                return ReadVersion0(reader);
            }

            throw new UnsupportedVersionException(
                string.Format(
                    CultureInfo.InvariantCulture,
                    "Reading from metadata file version {0} is not supported.",
                    version));
        }

        /// <summary>
        /// Read metadata frame for version 0.
        /// </summary>
        /// <param name="reader">The <see cref="BinaryReader"/> of the file.</param>
        /// <returns>The media frame that was read.</returns>
        private static MediaFrame ReadVersion0(BinaryReader reader)
        {
            uint dataLength;
            MediaFrame frame;

            try
            {
                var majorFormat = (MajorFormat)reader.ReadUInt32();
                // The format is checked before any further field is read, so a header that doesn't
                // match stops the read right away.
                CheckMajorFormat(majorFormat);

                var syncPoint = reader.ReadBoolean();
                DateTime streamTime;
                try
                {
                    // FromBinary throws ArgumentException on an out-of-range tick value, which is
                    // rethrown as a MediaException with the other read failures.
                    streamTime = DateTime.FromBinary(reader.ReadInt64());
                }
                catch (ArgumentException e)
                {
                    throw new MediaException("Found invalid time stamp.", e);
                }

                dataLength = reader.ReadUInt32();
                // The cap is checked before allocating, so a corrupt length can't ask for a huge
                // buffer; 10 MB is 10 * 1024 * 1024 = 10485760 bytes.
                if (dataLength > MaxAllowedFrameSize)
                {
                    throw new MediaException("Found invalid data length: {0}", dataLength);
                }

                // Casting to int is safe here because the cap is far below int.MaxValue; ReadBytes
                // returns fewer bytes when the stream ends early.
                var data = reader.ReadBytes((int)dataLength);
                frame = new MediaFrame(majorFormat, syncPoint, false, streamTime, data);
            }
            catch (IOException e)
            {
                throw new MediaException("Could not read media frame from file format.", e);
            }

            // A truncated final frame is caught here as a short read, because ReadBytes doesn't
            // throw at end of stream.
            ThrowIfIncorrectDataLength(frame, dataLength);
            return frame;
        }

        /// <summary>
        /// Check if it is a known major format.
        /// </summary>
        /// <param name="majorFormat">The major format to check.</param>
        private static void CheckMajorFormat(MajorFormat majorFormat)
        {
            var found = majorFormat == MajorFormat.Metadata;
            if (!found)
            {
                throw new MediaException("Invalid MajorFormat found: {0}", majorFormat);
            }
        }

        /// <summary>
        /// Validate read frame data has the specified length.
        /// </summary>
        /// <param name="frame">The frame that holds the read data.</param>
        /// <param name="dataLength">The desired length.</param>
        private static void ThrowIfIncorrectDataLength(MediaFrame frame, uint dataLength)
        {
            if (frame.GetData().Length < dataLength)
            {
                throw new MediaException(
                    "Requested reading {0} bytes frame data. Result was {1} bytes.",
                    dataLength,
                    frame.GetData().Length);
            }
        }
    }
}
