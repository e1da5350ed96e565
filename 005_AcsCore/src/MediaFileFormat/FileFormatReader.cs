namespace AcsCore.MediaFileFormat
{
    using System;
    using System.Diagnostics;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.MediaStreaming;

    /// <summary>
    /// File format reader.
    /// </summary>
    public class FileFormatReader : IMediaFrameReadFilter, IBaseFilter
    {
        /// <summary>
        /// Reads frames in either direction through an index, and returns null while idle.
        /// </summary>
        private readonly ILog log = Log.Create();

        /// <summary>
        /// Used to synchronize access.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Supplies the frame data for positions that the index navigator resolves.
        /// </summary>
        private readonly IMediaFormatReader mediaFormatReader;

        private readonly IndexNavigator indexNavigator;

        /// <summary>
        /// Reading only begins after Start; reaching either end of the index or a failed seek
        /// returns to Idle.
        /// </summary>
        private State state;

        /// <summary>
        /// Is audio format AAC.
        /// </summary>
        private bool isAudioFormatAac;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileFormatReader"/> class.
        /// </summary>
        /// <param name="mediaFormatReader">The media format reader.</param>
        /// <param name="indexFormatReader">The index format reader.</param>
        /// <param name="videoDataRateLimiter">
        /// Data rate limiter filter used for video media frames from reader.
        /// </param>
        /// <param name="videoFrameRateLimiter">
        /// Frame rate limiter filter used for video media frames from reader.
        /// </param>
        public FileFormatReader(IMediaFormatReader mediaFormatReader, IIndexFormatReader indexFormatReader, MediaFrameDataRateLimiter videoDataRateLimiter = null, MediaFrameRateLimiter videoFrameRateLimiter = null)
        {
            this.log.Debug("Constructing");

            if (mediaFormatReader == null)
            {
                throw new ArgumentNullException("mediaFormatReader");
            }

            if (indexFormatReader == null)
            {
                throw new ArgumentNullException("indexFormatReader");
            }

            this.mediaFormatReader = mediaFormatReader;
            this.indexNavigator = new IndexNavigator(indexFormatReader, videoDataRateLimiter, videoFrameRateLimiter);

            this.state = State.Idle;
        }

        /// <summary>
        /// Gets or sets a value indicating whether video is requested.
        /// </summary>
        public bool IsVideoRequested
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.indexNavigator.IsVideoRequested;
                }
            }

            set
            {
                lock (this.syncRoot)
                {
                    this.indexNavigator.IsVideoRequested = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether audio is requested.
        /// </summary>
        public bool IsAudioRequested
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.indexNavigator.IsAudioRequested;
                }
            }

            set
            {
                lock (this.syncRoot)
                {
                    this.indexNavigator.IsAudioRequested = value;
                }
            }
        }

        /// <summary>
        /// Sets start time.
        /// </summary>
        /// <param name="time">The start time.</param>
        /// <param name="startPosition">The position.</param>
        public void SetStartTime(DateTime time, StartPosition startPosition = StartPosition.BeforeOrAtStartTime)
        {
            this.log.Debug("Set start time {0:yyyy-MM-dd HH:mm:ss.fffffff}", time);
            lock (this.syncRoot)
            {
                // A failed seek makes Read return null until Start is called again. A successful
                // seek leaves the state unchanged, so Start must still have been called.
                if (!this.indexNavigator.LoadSection(time, startPosition))
                {
                    this.state = State.Idle;
                }
            }
        }

        /// <summary>
        /// Starts the reader from start of file.
        /// </summary>
        public void Start()
        {
            this.log.Debug("Start");

            lock (this.syncRoot)
            {
                // Rewinds to the first section and clears the AAC flag, because the media type
                // frame that sets it will be read again.
                this.indexNavigator.LoadFirstSection();

                this.isAudioFormatAac = false;

                this.state = State.Reading;
            }
        }

        /// <summary>
        /// Reads a frame (<see cref="MediaFrame"/>) from the file.
        /// </summary>
        /// <returns>
        /// If the next media frame could be read, it is returned. If EOF is reached, an end of
        /// stream frame is returned. If the reader is idle, a null reference is returned.
        /// </returns>
        public MediaFrame Read()
        {
            MediaFrame result;
            lock (this.syncRoot)
            {
                switch (this.state)
                {
                    case State.Idle:
                        result = null;
                        break;
                    case State.Reading:
                        var positionOfNextFrame = this.indexNavigator.GetNextFrame();
                        // The end of the index is reported once as an end-of-stream frame; later
                        // calls return null.
                        if (positionOfNextFrame == null)
                        {
                            this.state = State.Idle;

                            result = MediaFrame.CreateEndOfStreamFrame();
                        }
                        else
                        {
                            result = this.ReadMediaFrame(positionOfNextFrame.Value);
                        }

                        break;
                    default:
                        throw Asserter.FailException("Invalid state: {0}", this.state);
                }
            }

            this.log.Trace("Read frame result: {0}", result);
            return result;
        }

        public MediaFrame ReadPreviousFrame()
        {
            MediaFrame result;
            lock (this.syncRoot)
            {
                switch (this.state)
                {
                    case State.Idle:
                        result = null;
                        break;
                    case State.Reading:
                        // Steps backward through the index. Running out of frames also returns end
                        // of stream and goes idle.
                        var positionOfPreviousFrame = this.indexNavigator.GetPreviousFrame();
                        if (positionOfPreviousFrame == null)
                        {
                            this.state = State.Idle;

                            result = MediaFrame.CreateEndOfStreamFrame();
                        }
                        else
                        {
                            result = this.ReadMediaFrame(positionOfPreviousFrame.Value);
                        }

                        break;
                    default:
                        throw Asserter.FailException("Invalid state: {0}", this.state);
                }
            }

            this.log.Trace("Read previous frame result: {0}", result);
            return result;
        }

        private MediaFrame ReadMediaFrame(long framePosition)
        {
            // The AAC flag comes from the previous media type frame, so the media type must be
            // read before the audio frames that depend on it.
            var mediaFrame = this.mediaFormatReader.GetFrame(framePosition, this.isAudioFormatAac);

            this.log.Trace("Read {0} bytes of media data", mediaFrame.GetData().Length);

            if (mediaFrame.MajorFormat == MajorFormat.MediaType)
            {
                var telvonexMediaTypeArray = TelvonexMediaTypeArray.Parse(mediaFrame.GetData());

                // Is audio format AAC
                var audioMediaType = telvonexMediaTypeArray.AudioMediaType;
                // Updated on every media type frame, so a later frame without AAC audio clears the
                // flag.
                this.isAudioFormatAac = audioMediaType != null && audioMediaType.AudioEncoding == AudioEncoding.Aac;

                mediaFrame = this.ToMediaTypeFrame(telvonexMediaTypeArray);
            }

            return mediaFrame;
        }

        private MediaTypeFrame ToMediaTypeFrame(TelvonexMediaTypeArray telvonexMediaTypeArray)
        {
            // IsAudioRequested takes the lock again; this works because Monitor locks are
            // re-entrant on the same thread.
            if (this.IsAudioRequested)
            {
                return new MediaTypeFrame(telvonexMediaTypeArray);
            }

            // Without an audio request, the audio entry is removed and only the video media type
            // is kept.
            return new MediaTypeFrame(new TelvonexMediaTypeArray(telvonexMediaTypeArray.VideoMediaType));
        }

        private enum State
        {
            Idle,
            Reading
        }
    }
}
