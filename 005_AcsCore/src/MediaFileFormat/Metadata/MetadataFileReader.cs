using System;
using System.Globalization;
using System.IO;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;
using System.Diagnostics.CodeAnalysis;

namespace AcsCore.MediaFileFormat.Metadata
{
    /// <summary>
    /// Reads metadata recording files according to file format.
    /// </summary>
    public class MetadataFileReader : IMetadataFileReader
    {
        /// <summary>
        /// Reader states.
        /// </summary>
        private enum State
        {
            /// <summary>
            /// Stopped.
            /// </summary>
            Stopped,

            /// <summary>
            /// Started.
            /// </summary>
            Started
        }

        /// <summary>
        /// The log.
        /// </summary>
        private readonly ILog _log = Log.Create();

        /// <summary>
        /// The synchronization root.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// The <c>MetadataStreamSearcher</c> object.
        /// </summary>
        private readonly IMetadataStreamSearcher metadataStreamSearcher;

        /// <summary>
        /// Is the instance disposed?
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// The <c>MetadataFormatReader</c> object.
        /// </summary>
        private MetadataFormatReader metadataFormatReader;

        /// <summary>
        /// The <c>BinaryReader</c> object.
        /// </summary>
        private BinaryReader metadataBinaryReader;

        /// <summary>
        /// Current reader state.
        /// </summary>
        private State state;

        /// <summary>
        /// The latest frame read.
        /// </summary>
        private MediaFrame latestFrame;

        /// <summary>
        /// The time of the latest frame we read.
        /// </summary>
        private DateTime latestFrameTime;

        /// <summary>
        /// The start time to read from.
        /// </summary>
        private DateTime currentStartTime;

        /// <summary>
        /// The stop time to read to.
        /// </summary>
        private DateTime currentStopTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="MetadataFileReader"/> class.
        /// </summary>
        /// <param name="metadataStreamSearcher">The metadata stream searcher for finding the appropriate file when reading.</param>
        public MetadataFileReader(IMetadataStreamSearcher metadataStreamSearcher)
        {
            // Logging runs before the null check, so the message is written even when construction
            // fails.
            this._log.Debug("Constructing");
            Parameter.RequiresNotNull(metadataStreamSearcher);

            this.metadataStreamSearcher = metadataStreamSearcher;

            this.state = State.Stopped;

            this.currentStartTime = DateTime.MinValue;
            this.currentStopTime = DateTime.MinValue;
        }

        #region Implementation of IMediaFrameReadFilter

        /// <summary>
        /// Read a media frame.
        /// </summary>
        /// <returns>A MediaFrame object.</returns>
        public MediaFrame Read()
        {
            this.ThrowIfDisposed();

            lock (this._syncRoot)
            {
                if (this.state != State.Started)
                {
                    // A reader that isn't started always gets a default end-of-stream frame and
                    // never touches a file.
                    return MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.Default);
                }

                // A null latestFrame means Start has just run, so the first file still has to be
                // opened.
                bool initializing = this.latestFrame == null;
                if (initializing)
                {
                    if (!this.LoadFirstFile())
                    {
                        var endOfStreamFrame = MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.RecordingsUnavailable);
                        // The end-of-stream frame is stored as latestFrame so later calls skip
                        // initialization and fall into the null-format-reader branch.
                        this.latestFrame = endOfStreamFrame;
                        return endOfStreamFrame;
                    }
                }
                else if (this.metadataFormatReader == null)
                {
                    // After the stream has ended the format reader is closed, and further reads
                    // return null rather than another frame.
                    return null;
                }

                MediaFrame readFrame = this.ReadNextFrame();

                this.latestFrame = readFrame;
                // End-of-stream frames carry MinValue, so only real frame times advance
                // latestFrameTime, which is used to find the next file.
                if (readFrame != null && readFrame.StartTime != DateTime.MinValue)
                {
                    this.latestFrameTime = readFrame.StartTime;
                }

                this._log.Trace("Read {0}", readFrame);

                // This throws on a non-Utc timestamp after latestFrame has already been updated.
                PostCheckFrame(readFrame);

                return readFrame;
            }
        }

        #endregion

        #region Implementation of ISourceFilter

        /// <summary>
        /// Starts streaming.
        /// </summary>
        public void Start()
        {
            this._log.Debug("Start");
            this.ThrowIfDisposed();

            lock (this._syncRoot)
            {
                if (this.state != State.Stopped)
                {
                    throw new InvalidOperationException("Cannot start when state is " + this.state);
                }

                this.state = State.Started;
                this.latestFrame = null;
                // The next file is searched from latestFrameTime, so it starts at the interval
                // start until a frame has been read.
                this.latestFrameTime = this.currentStartTime;
            }
        }

        /// <summary>
        /// Ends streaming.
        /// </summary>
        public void EndStreaming()
        {
            this._log.Debug("End streaming");
            this.InternalEndStreaming();
        }

        /// <summary>
        /// Aborts streaming.
        /// </summary>
        public void AbortStreaming()
        {
            this._log.Debug("Abort streaming");
            this.InternalEndStreaming();
        }

        #endregion

        #region Implementation of IMetadataFileReader

        /// <summary>
        /// Sets the time interval to read from recordings within.
        /// </summary>
        /// <param name="startTime">The desired start time.</param>
        /// <param name="stopTime">The desired stop time.</param>
        public void SetTimeInterval(DateTime startTime, DateTime stopTime)
        {
            this._log.Debug(
                "Set time interval {0:yyyy-MM-dd HH:mm:ss.fffffff} ({1}) - {2:yyyy-MM-dd HH:mm:ss.fffffff} ({3}). ",
                startTime,
                startTime.Kind,
                stopTime,
                stopTime.Kind);
            lock (this._syncRoot)
            {
                // The interval can only be changed while stopped, so a running read keeps a fixed
                // range.
                if (this.state != State.Stopped)
                {
                    throw new InvalidOperationException("Cannot set time interval when state is " + this.state);
                }

                this.currentStartTime = startTime;
                this.currentStopTime = stopTime;
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes of resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        [SuppressMessage(
            "Microsoft.Design",
            "CA1063:ImplementIDisposableCorrectly",
            Justification = "Standard IDiposable implementation.")]
        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    // Release all managed resources here
                    this._log.Debug("Disposing");

                    if (this.metadataBinaryReader != null)
                    {
                        this.metadataBinaryReader.Close();
                    }
                }
            }

            this.isDisposed = true;
        }
        #endregion

        /// <summary>
        /// Throws <c>ObjectDisposedException</c> if instance is disposed.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (this.isDisposed)
            {
                this._log.Error("Instance is disposed.");
                throw new ObjectDisposedException(
                    string.Format(CultureInfo.InvariantCulture, "{0}", this.GetType().Name));
            }
        }

        /// <summary>
        /// The first file is the one that contains the start time.
        /// </summary>
        /// <returns>True if first file was available</returns>
        private bool LoadFirstFile()
        {
            Stream metadataStream;
            try
            {
                // The searcher chooses the file that holds the start time; a null result means
                // there is no recording for it.
                metadataStream = this.metadataStreamSearcher.GetMetadataStream(this.currentStartTime);
            }
            catch (IOException e)
            {
                this._log.Warn("Could not open recording file: {0}", e);
                return false;
            }
            catch (UnauthorizedAccessException e)
            {
                this._log.Warn("Could not open recording file: {0}", e);
                return false;
            }

            if (metadataStream == null)
            {
                return false;
            }

            this.LoadFileReader(metadataStream);

            // The format reader skips frames earlier than the start time the first time GetFrame
            // runs.
            this.metadataFormatReader.SetStartTime(this.currentStartTime);
            return true;
        }

        /// <summary>
        /// Loads the file reader.
        /// </summary>
        /// <param name="metadataStream">The metadata stream.</param>
        private void LoadFileReader(Stream metadataStream)
        {
            // Any previous file is closed first, so only one reader stays open at a time.
            this.CloseFileReader();
            this.metadataBinaryReader = new BinaryReader(metadataStream);
            this.metadataFormatReader = new MetadataFormatReader(this.metadataBinaryReader);
        }

        /// <summary>
        /// Closes the file reader.
        /// </summary>
        private void CloseFileReader()
        {
            if (this.metadataFormatReader != null)
            {
                this.metadataFormatReader = null;
                // The reader is cleared before the stream is closed, and a null format reader is
                // what Read and CloseFileReader check.
                this.metadataBinaryReader.BaseStream.Flush();
                this.metadataBinaryReader.Close();
                this.metadataBinaryReader = null;
            }
        }

        /// <summary>
        /// Internal helper to stop / abort source.
        /// </summary>
        private void InternalEndStreaming()
        {
            this.ThrowIfDisposed();

            lock (this._syncRoot)
            {
                this.CloseFileReader();
                this.state = State.Stopped;
                // Both times go back to MinValue, so the interval has to be set again before the
                // next Start.
                this.currentStartTime = DateTime.MinValue;
                this.currentStopTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Reads the next frame. If we are at the end of the file it takes the next file
        /// and continues reading.
        /// </summary>
        /// <returns>The media frame.</returns>
        private MediaFrame ReadNextFrame()
        {
            // A frame exactly at the stop time ends the interval on the following call, and that
            // frame is still returned.
            if (this.latestFrame != null && this.latestFrame.StartTime == this.currentStopTime)
            {
                this.CloseFileReader();
                return MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.TimeIntervalEnded);
            }

            MediaFrame frame;
            try
            {
                frame = this.metadataFormatReader.GetFrame();
            }
            catch (MediaException e)
            {
                this._log.Warn("Could not read media frame: {0}", e);
                // A read error becomes an end-of-stream frame, which sends the next step to try
                // the following file.
                frame = MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.FileError);
            }

            if (frame.MajorFormat == MajorFormat.EndOfStream)
            {
                // Reaching the end of the file moves reading on to the next file; if that fails
                // too, the stream ends with that result.
                frame = this.ReadWhenEndOfStream();
                if (frame.MajorFormat == MajorFormat.EndOfStream)
                {
                    this.CloseFileReader();
                    return frame;
                }
            }

            // Frames after the stop time are never returned; the first one closes the file and
            // ends the interval.
            if (frame.StartTime > this.currentStopTime)
            {
                this.CloseFileReader();
                return MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.TimeIntervalEnded);
            }

            return frame;
        }

        /// <summary>
        /// We are about to read the next file. If it does not exist we end by the EOS frame.
        /// </summary>
        /// <returns>A frame.</returns>
        private MediaFrame ReadWhenEndOfStream()
        {
            try
            {
                Stream metadataStream;
                try
                {
                    // Searching from just after the last frame time keeps playback going into the
                    // file that follows the current one, not the current one again.
                    metadataStream = this.metadataStreamSearcher.GetMetadataStream(this.latestFrameTime.AddTicks(1));
                }
                catch (IOException e)
                {
                    return this.HandleErrorWhenEndOfStream(e);
                }
                catch (UnauthorizedAccessException e)
                {
                    return this.HandleErrorWhenEndOfStream(e);
                }

                if (metadataStream == null)
                {
                    // A missing next file is reported as a file error here, while an IOException
                    // is reported as recordings unavailable.
                    return MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.FileError);
                }

                this.LoadFileReader(metadataStream);

                // Continue just after the latest read, so the last frame is not returned again.
                this.metadataFormatReader.SetStartTime(this.latestFrameTime.AddTicks(1));

                return this.metadataFormatReader.GetFrame();
            }
            catch (EndOfStreamException e)
            {
                this._log.Warn("Could not read media frame: {0}", e);
                this.CloseFileReader();
                return MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.FileError);
            }
            catch (MediaException e)
            {
                this._log.Warn("Could not read media frame: {0}", e);
                this.CloseFileReader();
                return MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.FileError);
            }
        }

        /// <summary>
        /// Handles issues when we want to read the next file, but there is no next file.
        /// </summary>
        /// <param name="e">The exception that must be handled.</param>
        /// <returns>A frame.</returns>
        private MediaFrame HandleErrorWhenEndOfStream(Exception e)
        {
            this._log.Warn("Could not open subsequent recording file: {0}", e);
            return MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.RecordingsUnavailable);
        }

        /// <summary>
        /// Perform post check on media frame.
        /// </summary>
        /// <param name="mediaFrame">Media frame to check.</param>
        private static void PostCheckFrame(MediaFrame mediaFrame)
        {
            // MinValue is skipped because end-of-stream frames carry no timestamp.
            if (mediaFrame.StartTime != DateTime.MinValue)
            {
                if (mediaFrame.StartTime.Kind != DateTimeKind.Utc)
                {
                    throw new MediaException(
                        "Invalid start time kind detected. Expected Utc, found: {0}",
                        mediaFrame.StartTime.Kind);
                }
            }
        }
    }
}
