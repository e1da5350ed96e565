namespace AcsCore.MediaFileFormat
{
    using System;
    using System.IO;

    using Telvonex.Core.Logging;
    using Telvonex.MediaStreaming;

    /// <summary>
    /// Utility class that helps writing an index file.
    /// </summary>
    public class IndexFormatWriter : IIndexFormatWriter
    {
        /// <summary>
        /// Holds an object implementing the log interface.
        /// </summary>
        private readonly ILog log = Log.Create();
        
        /// <summary>
        /// The <see cref="BinaryWriter"/> to write to.
        /// </summary>
        private readonly BinaryWriter writer;

        /// <summary>
        /// Holds the current state of this instance.
        /// </summary>
        private State state;

        /// <summary>
        /// Holds a value indicating whether a <see cref="MajorFormat.MediaType"/> frame
        /// has been added to the current <see cref="currentSection"/>.
        /// </summary>
        private bool isMediaTypeReceived;

        /// <summary>
        /// Holds a value indicating whether a non-meta data frame has been added to
        /// the current <see cref="currentSection"/>.
        /// </summary>
        private bool isSectionStartTimeReceived;

        /// <summary>
        /// Holds a value indicating whether a <see cref="MajorFormat.Configuration"/> frame
        /// has been added to the current <see cref="currentSection"/>.
        /// </summary>
        private bool isConfigurationReceived;

        /// <summary>
        /// Holds the current section header.
        /// </summary>
        private IndexSectionHeader currentSection;

        /// <summary>
        /// Holds the offset to <see cref="currentSection"/>.
        /// </summary>
        private long currentSectionOffset;

        /// <summary>
        /// Holds the last section header added to the stream. <c>null</c> if no section has been added.
        /// </summary>
        private IndexSectionHeader lastSection;

        /// <summary>
        /// Holds the offset to <see cref="lastSection"/>.
        /// </summary>
        private long lastSectionOffset;

        /// <summary>
        /// Initializes a new instance of the <see cref="IndexFormatWriter"/> class.
        /// </summary>
        /// <param name="writer">
        /// The writer to write to.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="writer"/> is a null reference.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The base stream of <paramref name="writer"/> is not seekable.
        /// </exception>
        public IndexFormatWriter(BinaryWriter writer)
        {
            this.log.Debug("Constructing");

            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Seeking is needed to go back and rewrite section headers after their frames are
            // written.
            if (!writer.BaseStream.CanSeek)
            {
                throw new ArgumentException("Output stream must be seekable.", "writer");
            }

            this.state = State.WaitingForSection;
            this.writer = writer;
            // A last offset of NoMoreSectionOffset marks that nothing has been written yet, and
            // StartSection uses it to decide whether to emit the version and file header.
            this.lastSectionOffset = IndexFileFormatHandler.NoMoreSectionOffset;
        }

        /// <summary>
        /// Starts a new section in the index file.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Already writing a section.
        /// </exception>
        /// <exception cref="MediaException">
        /// Could not start section.
        /// </exception>
        public void StartSection()
        {
            this.log.Debug("Start section");

            if (this.state != State.WaitingForSection)
            {
                throw new InvalidOperationException("Cannot start new section when state is " + this.state);
            }

            long offset;

            try
            {
                // New sections are always appended at the current end of the stream.
                offset = this.writer.BaseStream.Seek(0, SeekOrigin.End);
            }
            catch (IOException ioe)
            {
                throw new MediaException("Could not start index section.", ioe);
            }

            if (this.lastSectionOffset == IndexFileFormatHandler.NoMoreSectionOffset)
            {
                try
                {
                    // First section only: the layout is a UInt32 version, an 8-byte file header,
                    // then the first section header.
                    this.writer.Write(IndexFileFormatHandler.CurrentVersion);
                }
                catch (IOException ioe)
                {
                    throw new MediaException("Could not start index section.", ioe);
                }

                // The size of a UInt32 is 4 bytes, so with an empty stream offset becomes 4 and
                // the first section header lands at 4 + 8 = 12.
                offset += System.Runtime.InteropServices.Marshal.SizeOf(IndexFileFormatHandler.CurrentVersion.GetType());

                var header = new IndexFileHeader();
                // The header is written before offset is advanced, so the target must add the
                // header size here.
                header.FirstSectionOffset = offset + IndexFileHeader.Size;
                header.Write(this.writer);

                offset += IndexFileHeader.Size;
            }
            else
            {
                // The previous section is rewritten in place so that its next link points at the
                // new section, forming a forward-linked chain.
                this.lastSection.NextSectionOffset = offset;

                try
                {
                    this.writer.BaseStream.Seek(this.lastSectionOffset, SeekOrigin.Begin);
                    this.lastSection.Write(this.writer);
                    // Return to the end, where the new section header goes.
                    offset = this.writer.BaseStream.Seek(this.lastSection.NextSectionOffset, SeekOrigin.Begin);
                }
                catch (IOException ioe)
                {
                    throw new MediaException("Could not start index section.", ioe);
                }
            }

            this.currentSectionOffset = offset;
            this.currentSection = new IndexSectionHeader();

            // Stays dirty until CloseSection, so a section left open by an interrupted write can
            // be recognised when read.
            this.currentSection.IsDirty = true;
            this.currentSection.FrameHeadersOffset = this.currentSectionOffset + IndexSectionHeader.Size;
            this.currentSection.NextSectionOffset = IndexFileFormatHandler.NoMoreSectionOffset;
            // The header is written now as a placeholder; its times and dirty flag are rewritten
            // later in place.
            this.currentSection.Write(this.writer);

            this.state = State.WritingToSection;
            this.isSectionStartTimeReceived = false;
            this.isMediaTypeReceived = false;
            this.isConfigurationReceived = false;
        }

        /// <summary>
        /// Appends a frame to the index section.
        /// </summary>
        /// <param name="frame">
        /// The frame to add.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// Currently not writing a section.
        /// </exception>
        /// <exception cref="MediaException">
        /// The first frame in a section must be of <see cref="MajorFormat.MediaType"/> - or -
        /// A <see cref="MajorFormat.MediaType"/> frame has already been added to the current section - or -
        /// A <see cref="MajorFormat.Configuration"/> frame has already been added to the current section - or -
        /// Could not write frame header.
        /// </exception>
        public void AddFrame(IndexFrameHeader frame)
        {
            this.AddFrameChecks(frame);

            if (frame.MajorFormat == MajorFormat.MediaType)
            {
                this.isMediaTypeReceived = true;
            }
            else if (frame.MajorFormat == MajorFormat.Configuration)
            {
                this.isConfigurationReceived = true;
            }

            // The start time comes from the first JPEG or H.264 I-frame, not from MediaType or
            // Configuration frames, and is persisted right away so it survives if the section is
            // never closed.
            if (!this.isSectionStartTimeReceived)
            {
                if (frame.MajorFormat == MajorFormat.Jpeg || frame.MajorFormat == MajorFormat.H264IFrame)
                {
                    this.currentSection.StartTime = frame.Time;

                    try
                    {
                        long currentPosition = this.writer.BaseStream.Position;
                        this.writer.BaseStream.Seek(this.currentSectionOffset, SeekOrigin.Begin);
                        this.currentSection.Write(this.writer);
                        // Go back to the end of the frame list so the next frame header is
                        // appended after the last.
                        this.writer.BaseStream.Seek(currentPosition, SeekOrigin.Begin);
                    }
                    catch (IOException ioe)
                    {
                        throw new MediaException("Could not add frame header to index format.", ioe);
                    }

                    this.isSectionStartTimeReceived = true;
                }
            }
           
            // The writer's IOException is wrapped as MediaException inside frame.Write.
            frame.Write(this.writer);

            // Kept only in memory; written to the file only when CloseSection rewrites the header.
            this.currentSection.StopTime = frame.Time;
        }

        /// <summary>
        /// Closes the current section.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Currently not writing a section.
        /// </exception>
        /// <exception cref="MediaException">
        /// Could not close index section.
        /// </exception>
        public void CloseSection()
        {
            this.log.Debug("Close section");

            if (this.state != State.WritingToSection)
            {
                throw new InvalidOperationException("Cannot close section when state is " + this.state);
            }

            // Clearing the flag and writing the header with the final stop time marks the section
            // complete.
            this.currentSection.IsDirty = false;

            try
            {
                this.writer.BaseStream.Seek(this.currentSectionOffset, SeekOrigin.Begin);
                this.currentSection.Write(this.writer);
                // Leave the stream at the end so the next section or flush sees the full file.
                this.writer.BaseStream.Seek(0, SeekOrigin.End);
            }
            catch (IOException ioe)
            {
                throw new MediaException("Could not close index section.", ioe);
            }
            catch (ObjectDisposedException ode)
            {
                throw new MediaException("Could not close index section.", ode);
            }

            // Remembered so that the next StartSection can fill in this section's next link.
            this.lastSectionOffset = this.currentSectionOffset;
            this.lastSection = this.currentSection;

            this.state = State.WaitingForSection;
        }

        /// <summary>
        /// Flushes the output stream.
        /// </summary>
        /// <exception cref="MediaException">
        /// Could not flush the underlying stream.
        /// </exception>
        public void Flush()
        {
            try
            {
                this.writer.Flush();
            }
            catch (IOException ioe)
            {
                throw new MediaException("Could not flush data to output stream.", ioe);
            }
        }

        /// <summary>
        /// Checks that it is possible to add the <paramref name="frame"/> to the
        /// current section.
        /// </summary>
        /// <param name="frame">
        /// The frame in question.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// Currently not writing a section.
        /// </exception>
        /// <exception cref="MediaException">
        /// The first frame in a section must be of <see cref="MajorFormat.MediaType"/> - or -
        /// A <see cref="MajorFormat.MediaType"/> frame has already been added to the current section - or -
        /// A <see cref="MajorFormat.Configuration"/> frame has already been added to the current section.
        /// </exception>
        private void AddFrameChecks(IndexFrameHeader frame)
        {
            if (this.state != State.WritingToSection)
            {
                throw new InvalidOperationException("Cannot write frame when state is " + this.state);
            }

            // MediaType must come first in each section; this also rules out a second MediaType,
            // since the flag is already set after the first.
            if (!this.isMediaTypeReceived && frame.MajorFormat != MajorFormat.MediaType)
            {
                throw new MediaException("MajorFormat of first frame in section must be MediaType. Found " + frame.MajorFormat);
            }

            if (frame.MajorFormat == MajorFormat.MediaType && this.isMediaTypeReceived)
            {
                throw new MediaException("MediaType can only be added once.");
            }

            if (frame.MajorFormat == MajorFormat.Configuration && this.isConfigurationReceived)
            {
                throw new MediaException("Configurations can only be added once.");
            }
        }

        /// <summary>
        /// Holds possible states of the <see cref="IndexFormatWriter"/>.
        /// </summary>
        private enum State
        {
            /// <summary>
            /// No more frames can be added. Call <see cref="IndexFormatWriter.StartSection"/>
            /// to get a new section.
            /// </summary>
            WaitingForSection,

            /// <summary>
            /// Currently writing to a section. Call <see cref="IndexFormatWriter.CloseSection"/>
            /// to close the current section and to be able to start a new one.
            /// </summary>
            WritingToSection
        }
    }
}
