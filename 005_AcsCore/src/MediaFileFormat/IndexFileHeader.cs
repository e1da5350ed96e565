namespace AcsCore.MediaFileFormat
{
    using System;
    using System.IO;

    using Telvonex.MediaStreaming;

    /// <summary>
    /// Represents the header of an index file. This is the first information in
    /// the file.
    /// </summary>
    internal class IndexFileHeader
    {
        /// <summary>
        /// Gets the size (in bytes) of the header.
        /// </summary>
        public static long Size
        {
            get
            {
                // Eight bytes, the single Int64 first section offset written by Write.
                return 8;
            }
        }

        /// <summary>
        /// Gets or sets the first section offset.
        /// </summary>
        public long FirstSectionOffset { get; set; }

        /// <summary>
        /// Writes the file header to <paramref name="writer"/>.
        /// </summary>
        /// <param name="writer">
        /// The binary writer to write to.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="writer"/> is a null reference.
        /// </exception>
        /// <exception cref="MediaException">
        /// Could not write to underlying stream.
        /// </exception>
        public void Write(BinaryWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            try
            {
                // The header holds only this offset; the format version is written separately
                // before it by the writer.
                writer.Write(this.FirstSectionOffset);
            }
            catch (IOException ioe)
            {
                throw new MediaException("Could not write index file header.", ioe);
            }
        }

        /// <summary>
        /// Reads the file header from <paramref name="reader"/>. 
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
        /// Could not read from underlying stream.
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

            // Versions 0 and 1 share the same file header layout; only the frame header differs.
            if (version == 0 || version == 1)
            {
                try
                {
                    this.FirstSectionOffset = reader.ReadInt64();
                }
                catch (IOException ioe)
                {
                    throw new MediaException("Could not read index file header.", ioe);
                }
            }
            else
            {
                throw IndexFileFormatHandler.CreateUnsupportedVersionException(version);
            }
        }
    }
}
