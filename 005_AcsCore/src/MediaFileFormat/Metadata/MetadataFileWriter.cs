using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;


namespace AcsCore.MediaFileFormat.Metadata
{
    /// <summary>
    /// Writer for metadata recording files. Only supports the file max size feature.
    /// </summary>
    public class MetadataFileWriter : IFlushableMediaFrameWriteFilter
    {
        /// <summary>
        /// Used in <c>MetadataFileWriter</c>.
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
        /// Provides the output stream and raises RenewalRequested when a new file should begin.
        /// </summary>
        private readonly IRecordingStreamProvider recordingStreamProvider;

        private State state;
        private IMetadataFormatWriter metadataFormatWriter;
        private BinaryWriter metadataBinaryWriter;
        private bool isDisposed;

        /// <summary>
        /// Null means no metadata frame has been written since Start, so the first frame is
        /// accepted whatever its time.
        /// </summary>
        private DateTime? lastMetadataTime;

        /// <summary>
        /// The log.
        /// </summary>
        private readonly ILog log = Log.Create();

        /// <summary>
        /// The synchronization root.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="MetadataFileWriter"/> class.
        /// </summary>
        /// <param name="recordingStreamProvider">The recording stream provider.</param>
        public MetadataFileWriter(IRecordingStreamProvider recordingStreamProvider)
        {
            this.recordingStreamProvider = recordingStreamProvider;
        }

        /// <summary>
        /// Occurs when file writing has started.
        /// </summary>
        public event EventHandler<MetadataFileWritingStartedEventArgs> FileWritingStarted;

        /// <summary>
        /// Starts this filter.
        /// </summary>
        public void Start()
        {
            this.ThrowIfDisposed();
            this.log.Debug("Start");

            lock (this.syncRoot)
            {
                if (this.state == State.Started)
                {
                    throw new InvalidOperationException("Cannot start when state is " + this.state);
                }

                this.lastMetadataTime = null;

                // A failed file open throws here before the state changes, so the writer stays
                // stopped.
                this.StartFileWriter();

                this.state = State.Started;

                // The handler is attached only once the file is open, so a second or a failed
                // Start leaves no handler behind.
                this.recordingStreamProvider.RenewalRequested += this.OnRecordingStreamProviderOnRenewalRequested;
            }
        }

        /// <summary>
        /// Stops this filter.
        /// </summary>
        public void Stop()
        {
            this.ThrowIfDisposed();
            this.log.Debug("Stop");

            // The handler is detached first, so a renewal can't reopen files while the writer is
            // stopping.
            this.recordingStreamProvider.RenewalRequested -= this.OnRecordingStreamProviderOnRenewalRequested;

            lock (this.syncRoot)
            {
                if (this.state == State.Stopped)
                {
                    this.log.Debug("Ignoring stop because state is {0}", this.state);
                    return;
                }

                this.state = State.Stopped;

                this.StopFileWriter();
            }
        }

        /// <summary>
        /// Writes a media frame.
        /// </summary>
        /// <param name="mediaFrame">The <see cref="MediaFrame"/> to write.</param>
        public void Write(MediaFrame mediaFrame)
        {
            Parameter.RequiresNotNull(mediaFrame, nameof(mediaFrame));
            this.ThrowIfDisposed();

            lock (this.syncRoot)
            {
                if (this.state != State.Started)
                {
                    this.log.Debug("Ignoring write because state is {0}", this.state);
                    return;
                }

                this.log.Trace("Write {0}", mediaFrame);

                // Out-of-order metadata throws here before anything is written.
                this.CheckTimestamps(mediaFrame);

                // Frames that aren't metadata pass the state check but are dropped.
                if (mediaFrame.MajorFormat == MajorFormat.Metadata)
                {
                    this.metadataFormatWriter.AddMetadataFrame(mediaFrame);
                    this.lastMetadataTime = mediaFrame.StartTime;
                }
            }
        }

        /// <summary>
        /// Flushes the content of the file to disk.
        /// </summary>
        public void Flush()
        {
            this.log.Debug("Flush");
            this.ThrowIfDisposed();

            lock (this.syncRoot)
            {
                if (this.state != State.Started)
                {
                    this.log.Debug("Ignoring flush because state is {0}", this.state);
                    return;
                }

                try
                {
                    // Flush errors are only logged so that recording can go on.
                    this.metadataFormatWriter.Flush();
                }
                catch (MediaException e)
                {
                    // We would like to continue to record after a flush failure.
                    this.log.Warn("Could not flush data to recording files: {0}", e);
                }
            }
        }

        /// <summary>
        /// Calls Dispose(true).
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Base Class Method Overrides
        /// <summary>
        /// Releases resources held by the <see cref="MetadataFileWriter"/>.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1063:ImplementIDisposableCorrectly",
            Justification = "Follows .NET Recommendations.")]
        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    // Release all managed resources here
                    this.DisposeManagedResources();
                }
            }

            this.isDisposed = true;
        }

        /// <summary>
        /// Raises the <see cref="E:FileWritingStarted" /> event.
        /// </summary>
        protected virtual void OnFileWritingStarted()
        {
            this.RaiseEvent(this.FileWritingStarted, new MetadataFileWritingStartedEventArgs(this.recordingStreamProvider.CurrentFileWriterId));
        }
        #endregion

        /// <summary>
        /// Throws <c>ObjectDisposedException</c> if instance is disposed.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (this.isDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        private void DisposeManagedResources()
        {
            // A writer disposed while started is stopped first, so its handler is detached and
            // its buffered data is flushed into the file it closes.
            this.Stop();

            if (this.metadataBinaryWriter != null)
            {
                this.metadataBinaryWriter.Dispose();
                this.metadataBinaryWriter = null;
            }
        }

        /// <summary>
        /// The event can fire on another thread, so BreakFiles runs under syncRoot, and only while
        /// started.
        /// </summary>
        private void OnRecordingStreamProviderOnRenewalRequested(object sender, EventArgs e)
        {
            lock (this.syncRoot)
            {
                if (this.state == State.Started)
                {
                    this.BreakFiles();
                }
            }
        }

        /// <summary>
        /// Start the file writers.
        /// </summary>
        private void StartFileWriter()
        {
            // An open writer here means the previous stop didn't finish, and opening a second file
            // would lose the first one's handle.
            if (this.metadataBinaryWriter != null)
            {
                throw new MediaException("File writers are not correctly stopped.");
            }

            try
            {
                this.metadataBinaryWriter = new BinaryWriter(this.recordingStreamProvider.ProvideMetadataStream());
                this.metadataFormatWriter = new MetadataFormatWriter(this.metadataBinaryWriter);
            }
            catch (IOException e)
            {
                throw new MediaException("Could not start file writers.", e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new MediaException("Could not start file writers.", e);
            }

            this.log.Debug("file writer is assigned");
            // The handler is attached only after both writers exist, so a failed start leaves
            // nothing subscribed.
            this.metadataFormatWriter.FileWritingStarted += this.FileWritingStartedHandler;
        }

        /// <summary>
        /// Stops the file writers.
        /// </summary>
        private void StopFileWriter()
        {
            this.log.Debug("Stopping file writers");

            if (this.metadataBinaryWriter != null)
            {
                try
                {
                    // Buffered frames are flushed before the stream is closed, so they are written
                    // to the file that is ending.
                    this.metadataFormatWriter.Flush();
                }
                catch (MediaException e)
                {
                    Log.Warn("Failed to flush metadata format writer: {0}", e);
                }

                // The handler is detached before the writer is dropped, so an old writer can't
                // raise events for the new file.
                this.metadataFormatWriter.FileWritingStarted -= this.FileWritingStartedHandler;
                this.metadataFormatWriter = null;

                try
                {
                    this.metadataBinaryWriter.Close();
                }
                catch (IOException e)
                {
                    this.log.Warn("Could not close metadata file: {0}", e);
                }

                this.metadataBinaryWriter = null;
            }
        }

        /// <summary>
        /// Raises the FileWritingStarted event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void FileWritingStartedHandler(object sender, EventArgs e)
        {
            this.OnFileWritingStarted();
        }

        /// <summary>
        /// Helper method for raising events.
        /// </summary>
        /// <typeparam name="T">The specific EventArgs type.</typeparam>
        /// <param name="handler">The handler.</param>
        /// <param name="e">The event args.</param>
        private void RaiseEvent<T>(EventHandler<T> handler, T e)
            where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void CheckTimestamps(MediaFrame mediaFrame)
        {
            if (mediaFrame.MajorFormat == MajorFormat.Metadata)
            {
                if (this.lastMetadataTime.HasValue)
                {
                    // The check is strict, so a repeated timestamp is rejected just like an
                    // earlier one.
                    if (mediaFrame.StartTime <= this.lastMetadataTime.GetValueOrDefault())
                    {
                        throw new MediaException(
                            string.Format(
                                CultureInfo.InvariantCulture,
                                "Metadata timestamp ({0:HH:mm:ss.fffffff}) is less than or equal to previous metadata timestamp: ({1:HH:mm:ss.fffffff})",
                                mediaFrame.StartTime,
                                this.lastMetadataTime),
                            "mediaFrame");
                    }
                }
            }
        }

        private void BreakFiles()
        {
            // Stop then Start closes the current file and opens the next one from the provider.
            // If the next one cannot be opened, the writer is left as Stop leaves it.
            this.StopFileWriter();
            try
            {
                this.StartFileWriter();
            }
            catch (MediaException)
            {
                this.state = State.Stopped;
                this.recordingStreamProvider.RenewalRequested -= this.OnRecordingStreamProviderOnRenewalRequested;
                throw;
            }
        }
    }
}
