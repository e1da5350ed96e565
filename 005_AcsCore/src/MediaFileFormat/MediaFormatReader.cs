/*
 * Reads frames from a seekable stream in the layout MediaFormatWriter produces. The four-byte
 * version header is read lazily on the first use of Position or GetFrame, from wherever the stream
 * is at that moment. That version then selects how MediaFileFormatHandler parses every frame.
 * Offsets passed to GetFrame are absolute stream positions, such as those returned by
 * MediaFormatWriter.AddMediaFrame.
 */
using System;
using System.IO;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;

namespace AcsCore.MediaFileFormat
{
    public class MediaFormatReader : IMediaFormatReader
    {
        private readonly BinaryReader reader;

        private bool isInitialized;

        private uint formatVersion;

        public MediaFormatReader(BinaryReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            // Seeking is required because GetFrame(offset) jumps to absolute offsets.
            if (reader.BaseStream.CanSeek == false)
            {
                throw new ArgumentException("Input stream must be seekable.", "reader");
            }

            this.reader = reader;
        }

        public long Position
        {
            get
            {
                InitializeIfNecessary();
                return reader.BaseStream.Position;
            }
            set
            {
                // Initializing first makes sure the version header is consumed before the caller
                // moves the stream.
                InitializeIfNecessary();
                reader.BaseStream.Position = value;
            }
        }

        public MediaFrame GetFrame(long offset)
        {
            return GetFrame(offset, false);
        }

        public MediaFrame GetFrame(long offset, bool isAudioFormatAac)
        {
            InitializeIfNecessary();

            reader.BaseStream.Seek(offset, SeekOrigin.Begin);
            return MediaFileFormatHandler.ReadMediaFrame(reader, formatVersion, isAudioFormatAac);
        }

        public MediaFrame GetFrame()
        {
            InitializeIfNecessary();
            
            // Reads at the current position and never strips AAC AU headers.
            return MediaFileFormatHandler.ReadMediaFrame(reader, formatVersion);
        }

        private void InitializeIfNecessary()
        {
            if (!isInitialized)
            {
                Initialize();
            }
        }

        private void Initialize()
        {
            try
            {
                formatVersion = reader.ReadUInt32();
            }
            catch (IOException e)
            {
                throw new MediaException("Could not read format version.", e);
            }
            catch (OperationCanceledException e)
            {
                throw new MediaException("Could not read format version.", e);
            }

            Log.Debug("Found media file version {0}", formatVersion);
            // Set only after a successful read; if the read throws, the next access tries again.
            isInitialized = true;
        }
    }
}
