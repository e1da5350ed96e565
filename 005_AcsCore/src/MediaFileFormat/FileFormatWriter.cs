/*
 * Writes a stream of media frames into a media file plus an index, under one lock, in sections
 * opened by Start and closed by Stop. Write validates each frame against ordering rules, drops
 * Metadata frames, and records RGB24 frames only as VideoInfo. The remaining frames go to the
 * media writer, and the position it returns goes into an index entry for each frame. The first
 * frame a new writer accepts must be a MediaType frame. Video and audio frames then update
 * per-stream times and counters. The first video frame after Start raises FileWritingStarted, and
 * Stop raises FileWritingStopped with the last video or audio frame's time.
 */
namespace AcsCore.MediaFileFormat
{
    using System;
    using System.Diagnostics;
    using System.Globalization;

    using Telvonex.Core.Logging;
    using Telvonex.MediaStreaming;

    /// <summary>
    /// File format writer.
    /// </summary>
    public class FileFormatWriter
    {
        private readonly ILog log = Log.Create();

        /// <summary>
        /// Used to synchronize access.
        /// </summary>
        private readonly object writerLock = new object();

        /// <summary>
        /// Identifies this writer. The two-argument constructor uses id 0.
        /// </summary>
        private readonly FileWriterId fileWriterId;

        private readonly IMediaFormatWriter mediaFormatWriter;

        private readonly IIndexFormatWriter indexFormatWriter;

        private State state;

        /// <summary>
        /// Set by the first MediaType frame and never cleared, not even by Start. A writer
        /// therefore accepts exactly one MediaType frame in its lifetime, and later sections reject
        /// another.
        /// </summary>
        private MediaTypeFrame mediaTypeFrame;

        /// <summary>
        /// Start time of the first video frame since the last Start, or null before it arrives.
        /// </summary>
        private DateTime? startTime;

        /// <summary>
        /// The last seen video or audio frame.
        /// </summary>
        private MediaFrame lastVideoAudioFrame;

        /// <summary>
        /// Newest video and audio start times since Start, kept apart so that each stream must
        /// increase on its own.
        /// </summary>
        private DateTime? lastVideoTime;

        private DateTime? lastAudioTime;

        /// <summary>
        /// Running byte total of the video and audio frames written. Start does not reset it.
        /// </summary>
        private long dataCounter;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileFormatWriter"/> class.
        /// </summary>
        /// <param name="mediaFormatWriter">The media format writer.</param>
        /// <param name="indexFormatWriter">The index format writer.</param>
        public FileFormatWriter(IMediaFormatWriter mediaFormatWriter, IIndexFormatWriter indexFormatWriter)
            : this(new FileWriterId(0), mediaFormatWriter, indexFormatWriter)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileFormatWriter"/> class.
        /// </summary>
        /// <param name="fileWriterId">The file writer id.</param>
        /// <param name="mediaFormatWriter">The media format writer.</param>
        /// <param name="indexFormatWriter">The index format writer.</param>
        public FileFormatWriter(FileWriterId fileWriterId, IMediaFormatWriter mediaFormatWriter, IIndexFormatWriter indexFormatWriter)
        {
            this.log.Debug("Constructing");

            this.fileWriterId = fileWriterId;
            this.mediaFormatWriter = mediaFormatWriter;
            this.indexFormatWriter = indexFormatWriter;

            // Empty handlers keep every event non-null, so the direct invocations below need no
            // null check.
            this.FileWritingStarted += (e, args) => { };

            this.FileWritingStopped += (e, args) => { };

            this.FrameWritingBegin += (e, args) => { };

            this.FrameWritingEnd += (e, args) => { };

            this.state = State.Stopped;
        }

        /// <summary>
        /// Event fired when file is starting to be written.
        /// </summary>
        public event EventHandler<FileWritingEventArgs> FileWritingStarted;

        /// <summary>
        /// Event fired when file has stopped being written.
        /// </summary>
        public event EventHandler<FileWritingEventArgs> FileWritingStopped;

        public event EventHandler<FrameWritingBeginEventArgs> FrameWritingBegin;

        public event EventHandler<EventArgs> FrameWritingEnd;

        /// <summary>
        /// Gets the start time.
        /// </summary>
        public DateTime? StartTime
        {
            get
            {
                lock (this.writerLock)
                {
                    return this.startTime;
                }
            }
        }

        /// <summary>
        /// Gets the video frame counter.
        /// </summary>
        public int VideoFrameCounter { get; private set; }

        /// <summary>
        /// Taken from the most recent RawVideoRgb24 frame. Such frames update this property and are
        /// never written to the files.
        /// </summary>
        public VideoInfo VideoInfo { get; private set; }

        /// <summary>
        /// Gets the file writer id.
        /// </summary>
        public FileWriterId FileWriterId
        {
            get { return this.fileWriterId; }
        }

        /// <summary>
        /// Write media frame to file.
        /// </summary>
        /// <param name="mediaFrame">Media frame to write.</param>
        public void Write(MediaFrame mediaFrame)
        {
            // All state changes and event raising happen while writerLock is held, so event
            // handlers run inside the lock.
            lock (this.writerLock)
            {
                if (this.state != State.Started)
                {
                    throw new InvalidOperationException("Cannot write frame when state is " + this.state);
                }

                this.log.Trace("Write {0}", mediaFrame);

                // Runs before the format switch, so Metadata and RGB frames still fail on null,
                // but skip the order checks.
                this.WriteArgumentChecks(mediaFrame);

                switch (mediaFrame.MajorFormat)
                {
                    // Metadata frames pass only the null check and are dropped.
                    case MajorFormat.Metadata:
                        return;
                    // RGB24 frames have already gone through every check above, so one arriving
                    // before the MediaType frame is rejected. After that, such a frame only
                    // refreshes VideoInfo.
                    case MajorFormat.RawVideoRgb24:
                        this.VideoInfo = VideoInfo.FromMediaFrame(mediaFrame);
                        return;
                }

                // The checks guarantee that the first frame reaching here is the MediaType frame.
                // It is stored and then written like any other frame.
                if (this.mediaTypeFrame == null)
                {
                    this.mediaTypeFrame = (MediaTypeFrame)mediaFrame;
                }
                else if (mediaFrame.MajorFormat != MajorFormat.Configuration && mediaFrame.MajorFormat != MajorFormat.StorageContext)
                {
                    // Audio arriving before any video frame since Start is dropped without being
                    // written, so each section's first written video or audio frame is video.
                    if (this.lastVideoAudioFrame == null)
                    {
                        if (mediaFrame.MajorFormat == MajorFormat.Audio)
                        {
                            this.log.Info("Ignoring audio sample until a video sample has been received.");
                            return;
                        }
                    }

                    this.PrepareWritingVideoAudioFrame(mediaFrame);
                }

                // Configuration and StorageContext frames reach here without touching the counters
                // or times.
                this.WriteToFiles(mediaFrame);
            }
        }

        /// <summary>
        /// Start file writing with currently set settings.
        /// </summary>
        public void Start()
        {
            this.log.Debug("Start");
            
            lock (this.writerLock)
            {
                // A second Start keeps the open section and its counters.
                if (this.state == State.Started)
                {
                    this.log.Debug("Already started");
                    return;
                }

                // Per-section tracking is cleared, but mediaTypeFrame, VideoInfo and dataCounter
                // carry over.
                this.startTime = null;
                this.lastVideoAudioFrame = null;
                this.lastVideoTime = null;
                this.lastAudioTime = null;

                this.VideoFrameCounter = 0;

                // Each Start opens a new index section, and Stop closes it. The writer counts as
                // started only once the section is open.
                this.indexFormatWriter.StartSection();
                this.state = State.Started;
            }
        }

        /// <summary>
        /// Stop file writing.
        /// </summary>
        public void Stop()
        {
            this.log.Debug("Stop");

            lock (this.writerLock)
            {
                if (this.state == State.Stopped)
                {
                    this.log.Debug("Already stopped");
                    return;
                }

                // The state becomes Stopped before the section is closed, so a failing close still
                // leaves the writer stopped. Only MediaException is caught; any other exception
                // propagates.
                this.state = State.Stopped;

                try
                {
                    this.indexFormatWriter.CloseSection();
                }
                catch (MediaException e)
                {
                    this.log.Warn("Could not close index file section: {0}", e);
                }

                // FileWritingStopped is raised only if a video or audio frame was written since
                // Start. It carries that frame's start time, not the current time.
                if (this.lastVideoAudioFrame != null)
                {
                    var e = new FileWritingEventArgs(this.lastVideoAudioFrame.StartTime);
                    this.FileWritingStopped(this, e);
                }
            }
        }

        /// <summary>
        /// Flush data to disk.
        /// </summary>
        public void Flush()
        {
            this.log.Debug("Flush");

            lock (this.writerLock)
            {
                // Flushing while stopped is logged and ignored rather than treated as an error.
                if (this.state != State.Started)
                {
                    this.log.Debug("Cannot flush when state is {0}", this.state);
                    return;
                }

                this.mediaFormatWriter.Flush();
                this.indexFormatWriter.Flush();
            }
        }

        private void PrepareWritingVideoAudioFrame(MediaFrame mediaFrame)
        {
            // Only Video and Audio may reach this point; any other format not handled in Write is
            // rejected here.
            if (mediaFrame.MajorFormat != MajorFormat.Video && mediaFrame.MajorFormat != MajorFormat.Audio)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid MajorFormat: {0}", mediaFrame.MajorFormat), "mediaFrame");
            }

            // The first video or audio frame since Start sets startTime and raises
            // FileWritingStarted with it. This method also enforces the video-first rule.
            if (this.lastVideoAudioFrame == null)
            {
                if (mediaFrame.MajorFormat != MajorFormat.Video)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Expected video as first frame. Found: {0}", mediaFrame.MajorFormat));
                }

                this.startTime = mediaFrame.StartTime;
                var e = new FileWritingEventArgs(this.startTime.Value);
                this.FileWritingStarted(this, e);
            }

            this.lastVideoAudioFrame = mediaFrame;

            if (mediaFrame.MajorFormat == MajorFormat.Video)
            {
                ++this.VideoFrameCounter;

                this.lastVideoTime = mediaFrame.StartTime;
            }
            else
            {
                this.lastAudioTime = mediaFrame.StartTime;
            }

            this.dataCounter += mediaFrame.GetData().Length;
        }

        private void WriteToFiles(MediaFrame mediaFrame)
        {
            // FrameWritingBegin announces the payload size before anything is written.
            // FrameWritingEnd is raised only after both writers return, so handlers see no End for
            // a frame whose write threw.
            this.FrameWritingBegin(this, new FrameWritingBeginEventArgs(mediaFrame.GetData().Length));

            // The media writer returns the frame's index. The index entry stores it alongside the
            // time, format, sync flag and size.
            var index = this.mediaFormatWriter.AddMediaFrame(mediaFrame);

            var indexFrameHeader = new IndexFrameHeader();
            indexFrameHeader.Time = mediaFrame.StartTime;
            indexFrameHeader.MajorFormat = mediaFrame.MajorFormat;
            indexFrameHeader.IsSyncPoint = mediaFrame.IsSyncPoint;
            // The int length becomes uint; since lengths are never negative, the value is
            // unchanged.
            indexFrameHeader.MediaSize = (uint)mediaFrame.GetData().Length;
            indexFrameHeader.Index = index;

            this.indexFormatWriter.AddFrame(indexFrameHeader);
            this.FrameWritingEnd(this, new EventArgs());
        }

        private void WriteArgumentChecks(MediaFrame mediaFrame)
        {
            // Checks run in this order: null, the Metadata exemption, MediaType first and only
            // once, per-format rules, then the UTC rule. For example, a second MediaType frame
            // fails before its time is examined.
            if (mediaFrame == null)
            {
                throw new ArgumentNullException("mediaFrame");
            }

            if (mediaFrame.MajorFormat == MajorFormat.Metadata)
            {
                return;
            }

            if (this.mediaTypeFrame == null && mediaFrame.MajorFormat != MajorFormat.MediaType)
            {
                throw new ArgumentException("MajorFormat of first frame in section must be MediaType. Found " + mediaFrame.MajorFormat, "mediaFrame");
            }

            if (this.mediaTypeFrame != null && mediaFrame.MajorFormat == MajorFormat.MediaType)
            {
                throw new ArgumentException("MediaType has already been received.", "mediaFrame");
            }

            if ((mediaFrame.MajorFormat == MajorFormat.Configuration)
                && mediaFrame.IsSyncPoint)
            {
                throw new ArgumentException("Configuration frame must not be sync point.");
            }

            if (mediaFrame.MajorFormat == MajorFormat.Video)
            {
                // lastVideoTime is null only before the first video frame since Start, so only
                // that frame must be a sync point.
                if (this.lastVideoTime == null && !mediaFrame.IsSyncPoint)
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "First video frame must be sync point."), "mediaFrame");
                }

                if (this.lastVideoTime != null)
                {
                    // Timestamps must strictly increase within each stream. A video frame at the
                    // same instant as the previous video frame is rejected, but audio is compared
                    // only with audio, so audio older than the last video frame passes.
                    if (mediaFrame.StartTime <= this.lastVideoTime)
                    {
                        var errorMessage = "Video timestamp ({0:HH:mm:ss.fffffff}) is less than or equal to previous video timestamp: ({1:HH:mm:ss.fffffff})";
                        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, errorMessage, mediaFrame.StartTime, this.lastVideoTime), "mediaFrame");
                    }
                }
            }

            if (mediaFrame.MajorFormat == MajorFormat.Audio)
            {
                if (this.lastAudioTime != null)
                {
                    if (mediaFrame.StartTime <= this.lastAudioTime)
                    {
                        var errorMessage = "Audio timestamp ({0:HH:mm:ss.fffffff}) is less than or equal to previous audio timestamp: ({1:HH:mm:ss.fffffff})";
                        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, errorMessage, mediaFrame.StartTime, this.lastAudioTime), "mediaFrame");
                    }
                }
            }

            // DateTime.MinValue is exempt. Any other start time must be UTC, and this applies to
            // every non-Metadata frame, MediaType and Configuration included.
            if (mediaFrame.StartTime != DateTime.MinValue)
            {
                if (mediaFrame.StartTime.Kind != DateTimeKind.Utc)
                {
                    throw new ArgumentException("When StartTime is greater than DateTime.MinValue, StartTime.Kind must be DateTimeKind.Utc, found: " + mediaFrame.StartTime.Kind, "mediaFrame");
                }
            }
        }

        /// <summary>
        /// Write requires Started. Start and Stop each ignore a call that would leave the state
        /// unchanged.
        /// </summary>
        private enum State
        {
            Stopped,     // May be started.
            Started,     // May be stopped.
        }
    }
}
