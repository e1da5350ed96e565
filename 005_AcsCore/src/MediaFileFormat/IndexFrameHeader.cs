namespace AcsCore.MediaFileFormat
{
    using System;
    using System.Globalization;
    using System.IO;

    using Telvonex.MediaStreaming;

    /// <summary>
    /// All the information available about a frame,
    /// except the frame data itself.
    /// </summary>
    public class IndexFrameHeader
    {
        /// <summary>
        /// Value to be used as <see cref="MediaSize"/> when actual size is not known but
        /// need to be written to index format.
        /// </summary>
        public static readonly uint NoMediaSize;

        /// <summary>
        /// Gets the size (in bytes) of the header.
        /// </summary>
        public static long Size
        {
            get
            {
                // 8 ticks + 4 format + 1 bool + 4 media size + 8 index = 25 bytes, the version 1
                // layout; version 0 records have no media size and are 21 bytes.
                return 25;
            }
        }

        /// <summary>
        /// Gets or sets the start or end time of a media type session, a configuration
        /// update session, or the time of ownership of a audio/video segment.
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// Gets or sets the major format of the media carried in this frame.
        /// </summary>
        public MajorFormat MajorFormat { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the frame is a sync point. Sync
        /// points can be searched for.
        /// </summary>
        /// <value>True if Sync Point</value>
        public bool IsSyncPoint { get; set; }

        /// <summary>
        /// Gets or sets the size of the media data in a frame if available.
        /// </summary>
        /// <value>The size</value>
        public uint MediaSize { get; set; }

        /// <summary>
        /// Gets or sets a unique value by which the frame can be identified.
        /// </summary>
        public long Index { get; set; }

        /// <summary>
        /// Gets or sets the offset to the next frame.
        /// </summary>
        /// <value>Next offset</value>
        public long NextFrameOffset { get; set; }

        /// <summary>
        /// Gets or sets the offset of the previous frame.
        /// </summary>
        /// <value>Previous offset</value>
        public long PreviousFrameOffset { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            const string Format = "IndexFrameHeader {0:HH:mm:ss.fffffff}({1}) {2} {3} {4}Index:{5} NextFrameOffset:{6} PreviousFrameOffset:{7}";
            return string.Format(CultureInfo.InvariantCulture, Format, this.Time, this.Time.Kind, this.MajorFormat, this.MediaSize, this.IsSyncPoint ? "SyncPoint " : string.Empty, this.Index, this.NextFrameOffset, this.PreviousFrameOffset);
        }
        
        /// <summary>
        /// Writes the structure to the <paramref name="writer"/>.
        /// </summary>
        /// <param name="writer">
        /// The binary writer to write to.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="writer"/> is a null reference.
        /// </exception>
        /// <exception cref="MediaException">
        /// Could not write to the underlying stream.
        /// </exception>
        public void Write(BinaryWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            try
            {
                // Field order must match ReadVersion1 exactly; the writer always emits the current
                // version layout.
                writer.Write(this.Time.Ticks);
                // MajorFormat is stored by its numeric value, so renumbering the enum breaks
                // existing files.
                writer.Write((int)this.MajorFormat);
                writer.Write(this.IsSyncPoint);
                writer.Write(this.MediaSize);
                writer.Write(this.Index);
            }
            catch (IOException ioe)
            {
                throw new MediaException("Could not write index frame header.", ioe);
            }
        }

        /// <summary>
        /// Reads the structure from the reader. 
        /// </summary>
        /// <param name="reader">
        /// The reader to read from.
        /// </param>
        /// <param name="version">
        /// The version of the index file.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="reader"/> is a null reference.
        /// </exception>
        /// <exception cref="MediaException">
        /// Could not read from the underlying stream.
        /// </exception>
        /// <exception cref="UnsupportedVersionException">
        /// <paramref name="version"/> represents an unsupported version number.
        /// </exception>
        public void Read(BinaryReader reader, uint version)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            switch (version)
            {
                case 0: this.ReadVersion0(reader); break;
                case 1: this.ReadVersion1(reader); break;
                default: throw IndexFileFormatHandler.CreateUnsupportedVersionException(version);
            }
        }

        /// <summary>
        /// Reads the structure from the reader according to version 0 of the
        /// index format. 
        /// </summary>
        /// <param name="reader">
        /// The reader to read from.
        /// </param>
        /// <exception cref="MediaException">
        /// Could not read from the underlying stream.
        /// </exception>
        private void ReadVersion0(BinaryReader reader)
        {
            try
            {
                this.Time = ReadHeaderTimestamp(reader);
                this.MajorFormat = (MajorFormat)reader.ReadInt32();
                this.IsSyncPoint = reader.ReadBoolean();
                // Version 0 files carry no size field, so the size is reported as the default
                // NoMediaSize.
                this.MediaSize = NoMediaSize;
                this.Index = reader.ReadInt64();
            }
            catch (IOException ioe)
            {
                throw new MediaException("Could not read index frame header.", ioe);
            }
        }

        /// <summary>
        /// Reads the structure from the reader according to version 1 of the
        /// index format. 
        /// </summary>
        /// <param name="reader">
        /// The reader to read from.
        /// </param>
        /// <exception cref="MediaException">
        /// Could not read from the underlying stream.
        /// </exception>
        private void ReadVersion1(BinaryReader reader)
        {
            try
            {
                this.Time = ReadHeaderTimestamp(reader);
                this.MajorFormat = (MajorFormat)reader.ReadInt32();
                this.IsSyncPoint = reader.ReadBoolean();
                this.MediaSize = reader.ReadUInt32();
                this.Index = reader.ReadInt64();
            }
            catch (IOException ioe)
            {
                throw new MediaException("Could not read index frame header.", ioe);
            }
        }

        /// <summary>
        /// Reads the timestamp from a <paramref name="reader"/>. Assumes that reader is
        /// positioned at a timestamp.
        /// </summary>
        /// <param name="reader">
        /// The reader to read from.
        /// </param>
        /// <returns>
        /// The read timestamp.
        /// </returns>
        private static DateTime ReadHeaderTimestamp(BinaryReader reader)
        {
            var ticks = reader.ReadInt64();

            // Checked first because the DateTime constructor throws ArgumentOutOfRangeException on
            // out-of-range ticks, which callers would not expect from a read.
            if (ticks > DateTime.MaxValue.Ticks || ticks < DateTime.MinValue.Ticks)
            {
                throw new MediaException("Invalid timestamp in index frame header. Value = '{0}'", ticks);
            }

            // The Kind is always Unspecified, because only raw ticks are stored.
            return new DateTime(ticks);
        }
    }
}
