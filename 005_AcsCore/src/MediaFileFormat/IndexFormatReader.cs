namespace AcsCore.MediaFileFormat
{
    using System;
    using System.IO;
    using Telvonex.MediaStreaming;
    using Telvonex.Core.Logging;

    /// <summary>
    /// Utility class that helps in reading an index file.
    /// </summary>
    public class IndexFormatReader : IIndexFormatReader
    {
        /// <summary>
        /// The <see cref="BinaryReader"/> to read from.
        /// </summary>
        private readonly BinaryReader reader;

        /// <summary>
        /// Holds a value indicating whether this instance has been initialized.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Holds the current index file format version. 0 until this instance has been initialized.
        /// </summary>
        private uint formatVersion;

        /// <summary>
        /// Offset of first <see cref="IndexSectionHeader"/> in stream.
        /// </summary>
        private long firstSectionHeaderOffset;

        /// <summary>
        /// Initializes a new instance of the <see cref="IndexFormatReader"/> class.
        /// </summary>
        /// <param name="reader">
        /// The <see cref="BinaryReader"/> to read from.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="reader"/> is a null reference.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The underlying stream for <paramref name="reader"/> is not seekable.
        /// </exception>
        public IndexFormatReader(BinaryReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Seeking is required because every read jumps to an absolute offset.
            if (!reader.BaseStream.CanSeek)
            {
                throw new ArgumentException("Input stream must be seekable.", "reader");
            }

            this.reader = reader;
        }

        /// <summary>
        /// Gets the version of the index file format.
        /// </summary>
        public uint FormatVersion
        {
            get
            {
                // The version and file header are read lazily on the first access to any member.
                this.InitializeIfNecessary();
                return this.formatVersion;
            }
        }

        /// <summary>
        /// Gets the offset of the first <see cref="IndexSectionHeader"/> in the index file.
        /// </summary>
        public long FirstSectionHeaderOffset
        {
            get
            {
                this.InitializeIfNecessary();
                return this.firstSectionHeaderOffset;
            }
        }

        /// <summary>
        /// Gets a <see cref="IndexSectionHeader"/> by reading from <see cref="BinaryReader.BaseStream"/>.
        /// </summary>
        /// <param name="offset">
        /// The offset of the section header.
        /// </param>
        /// <returns>
        /// The <see cref="IndexSectionHeader"/> located at <paramref name="offset"/>.
        /// </returns>
        /// <exception cref="MediaException">
        /// Could not seek to specified offset -or- Could not read section header.
        /// </exception>
        public IndexSectionHeader GetSectionHeader(long offset)
        {
            this.InitializeIfNecessary();

            try
            {
                // Seeking can also throw other exceptions, such as on a negative offset; only
                // IOException is wrapped.
                this.reader.BaseStream.Seek(offset, SeekOrigin.Begin);
            }
            catch (IOException ioe)
            {
                throw new MediaException("Could not seek to offset.", ioe);
            }

            var header = new IndexSectionHeader();
            header.Read(this.reader, this.formatVersion);
            return header;
        }

        /// <summary>
        /// Gets a <see cref="IndexFrameHeader"/> by reading from <see cref="BinaryReader.BaseStream"/>.
        /// </summary>
        /// <param name="offset">
        /// The offset of the frame header.
        /// </param>
        /// <returns>
        /// The <see cref="IndexFrameHeader"/> located at <paramref name="offset"/>.
        /// </returns>
        /// <exception cref="MediaException">
        /// Could not seek to specified offset -or- Could not read frame header.
        /// </exception>
        public IndexFrameHeader GetFrameHeader(long offset)
        {
            this.InitializeIfNecessary();

            try
            {
                this.reader.BaseStream.Seek(offset, SeekOrigin.Begin);
            }
            catch (IOException ioe)
            {
                throw new MediaException("Could not seek to offset.", ioe);
            }

            var header = new IndexFrameHeader();
            header.Read(this.reader, this.formatVersion);

            // Frame headers are packed back to back with no links stored in the file, so
            // neighbours are derived from position: the next header starts where this one ends.
            header.NextFrameOffset = this.reader.BaseStream.Position;
            // Assumes fixed-size records of the current layout; the result can point before the
            // section's first frame header, and callers must bound it.
            header.PreviousFrameOffset = offset - IndexFrameHeader.Size;

            return header;
        }

        /// <summary>
        /// Initializes this instance if necessary.
        /// </summary>
        private void InitializeIfNecessary()
        {
            if (this.isInitialized)
            {
                return;
            }

            this.Initialize();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <exception cref="MediaException">
        /// Could not read from reader.
        /// </exception>
        private void Initialize()
        {
            try
            {
                // The file begins with a UInt32 version followed by the file header, so reading
                // always starts at offset 0.
                this.reader.BaseStream.Seek(0, SeekOrigin.Begin);
                this.formatVersion = this.reader.ReadUInt32();
            }
            catch (IOException ioe)
            {
                throw new MediaException("Could not read format version.", ioe);
            }
            catch (OperationCanceledException oce)
            {
                throw new MediaException("Could not read format version.", oce);
            }
            catch (UnauthorizedAccessException uae)
            {
                throw new MediaException("Could not read format version.", uae);
            }

            // Version is logged before validation, so an unsupported version still appears here
            // before the exception.
            Log.Debug("Found index file version {0}", this.formatVersion);

            var fileHeader = new IndexFileHeader();
            fileHeader.Read(this.reader, this.formatVersion);

            this.firstSectionHeaderOffset = fileHeader.FirstSectionOffset;

            // Set only after every read succeeds, so a failed attempt is retried on the next
            // access.
            this.isInitialized = true;
        }
    }
}
