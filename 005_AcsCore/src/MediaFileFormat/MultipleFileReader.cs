/*
 * Plays back a recorded time interval as one continuous frame stream that may span several
 * recording files. SetTimeInterval is accepted only while stopped, so it comes before Start. The
 * first Read opens the file pair that the searcher finds for the start time, and each Read then
 * pulls one frame through a FileFormatReader built over that pair's index and media streams. When
 * a file runs out, the next pair after the latest frame time is opened, its media type must match
 * the current one, and playback resumes from its key frame; otherwise an end-of-stream frame ends
 * the run. Every public member works under one lock.
 */
using System;
using System.IO;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;

namespace AcsCore.MediaFileFormat
{
    /// <summary>
    /// A pull-based source: the caller drives playback by calling Read repeatedly between Start and
    /// EndStreaming or AbortStreaming.
    /// </summary>
    public class MultipleFileReader : IMediaFrameReadFilter, ISourceFilter
    {
        private readonly ILog log = Log.Create();
        private readonly IRecordingStreamSearcher recordingStreamSearcher;
        private readonly MediaFrameDataRateLimiter videoDataRateLimiter;
        private readonly MediaFrameRateLimiter videoFrameRateLimiter;
        private readonly object syncRoot = new object();
        private bool isDisposed;
        /// <summary>
        /// Read returns frames only in Started; Start and SetTimeInterval require Stopped.
        /// </summary>
        private State state;
        /// <summary>
        /// The next five fields are set together in LoadFileReaders and cleared together in
        /// CloseFileReaders, so a null fileFormatReader means no file is open.
        /// </summary>
        private FileFormatReader fileFormatReader;
        private BinaryReader mediaBinaryReader;
        private IMediaFormatReader mediaFormatReader;
        private BinaryReader indexBinaryReader;
        private IIndexFormatReader indexFormatReader;
        private bool isVideoRequested;
        private bool isAudioRequested;
        /// <summary>
        /// The media type frame last read from the current file, compared against the first frame
        /// of each following file before playback continues across files.
        /// </summary>
        private MediaTypeFrame currentMediaType;
        /// <summary>
        /// Null means nothing has been read since Start, which makes the next Read open the first
        /// file; once an end-of-stream frame is stored here with the readers closed, later Reads
        /// return null.
        /// </summary>
        private MediaFrame latestFrame;
        /// <summary>
        /// Start time of the last frame that carried a real time, used as the search point for the
        /// next recording file.
        /// </summary>
        private DateTime latestFrameTime;
        private DateTime currentStartTime;
        private DateTime currentStopTime;
        private StartPosition requestedStartPosition;

        public MultipleFileReader(IRecordingStreamSearcher recordingStreamSearcher, MediaFrameDataRateLimiter videoDataRateLimiter = null, MediaFrameRateLimiter videoFrameRateLimiter = null)
        {
            log.Debug("Constructing");

            if (recordingStreamSearcher == null) throw new ArgumentNullException("recordingStreamSearcher");

            state = State.Stopped;
            this.recordingStreamSearcher = recordingStreamSearcher;
            this.videoDataRateLimiter = videoDataRateLimiter;
            this.videoFrameRateLimiter = videoFrameRateLimiter;
            isVideoRequested = true;
            isAudioRequested = true;

            // MinValue marks that no interval has been set; EndStreaming and AbortStreaming
            // restore these values.
            currentStartTime = DateTime.MinValue;
            currentStopTime = DateTime.MinValue;
        }

        public bool IsVideoRequested
        {
            get
            {
                CheckIsDisposed();

                lock (syncRoot)
                {
                    return isVideoRequested;
                }
            }
            set
            {
                CheckIsDisposed();

                lock (syncRoot)
                {
                    // At least one of audio or video must stay requested: with both true, clearing
                    // video succeeds, but clearing audio afterwards throws.
                    if (value == false && isAudioRequested == false)
                    {
                        throw new InvalidOperationException("Video or audio must be requested.");
                    }

                    isVideoRequested = value;

                    // Applies the change to the open file at once; files opened later copy the
                    // flag in LoadFileReaders.
                    if (fileFormatReader != null)
                    {
                        fileFormatReader.IsVideoRequested = isVideoRequested;
                    }
                }
            }
        }

        public bool IsAudioRequested
        {
            get
            {
                CheckIsDisposed();

                lock (syncRoot)
                {
                    return isAudioRequested;
                }
            }
            set
            {
                CheckIsDisposed();

                lock (syncRoot)
                {
                    if (value == false && isVideoRequested == false)
                    {
                        throw new InvalidOperationException("Video or audio must be requested.");
                    }

                    isAudioRequested = value;

                    if (fileFormatReader != null)
                    {
                        fileFormatReader.IsAudioRequested = isAudioRequested;
                    }
                }
            }
        }

        public MediaFrame Read()
        {
            CheckIsDisposed();

            lock (syncRoot)
            {
                // Reading while stopped yields an end-of-stream frame rather than an exception.
                if (state != State.Started)
                {
                    return MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.Default);
                }

                MediaFrame ret;

                if (latestFrame == null)
                {
                    // If the first file cannot be found or opened, the error frame is stored as
                    // latestFrame, so the next Read takes the else branch and, finding no reader,
                    // returns null.
                    if (LoadFirstFile() == false)
                    {
                        ret = MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.Error);
                        latestFrame = ret;
                        return ret;
                    }
                }
                else
                {
                    // The readers were closed after an end-of-stream frame, so there is nothing
                    // more to read.
                    if (fileFormatReader == null)
                    {
                        return null;
                    }
                }

                ret = ReadNextFrame();

                latestFrame = ret;

                // Frames without a time leave latestFrameTime unchanged, so the search for the
                // next file keeps using the last real timestamp.
                if (ret != null && ret.StartTime != DateTime.MinValue)
                {
                    latestFrameTime = ret.StartTime;
                }

                log.Trace("Read {0}", ret);

                // Throws MediaException when a timed frame is not in UTC.
                PostCheckFrame(ret);

                return ret;
            }
        }

        public void Start()
        {
            log.Debug("Start");

            CheckIsDisposed();

            lock (syncRoot)
            {
                if (state != State.Stopped)
                {
                    throw new InvalidOperationException("Cannot start when state is " + state);
                }

                state = State.Started;

                latestFrame = null;
                // Until the first frame arrives, the interval start serves as the latest frame
                // time.
                latestFrameTime = currentStartTime;
                currentMediaType = null;
            }
        }

        public void EndStreaming()
        {
            log.Debug("End streaming");

            // Ending and aborting behave the same: both close the open readers and clear the
            // interval.
            InternalEndStreaming();
        }

        public void AbortStreaming()
        {
            log.Debug("Abort streaming");

            InternalEndStreaming();
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose closes the binary readers only on the disposing path. isDisposed is set on
            // every call, so any later public call throws ObjectDisposedException.
            GC.SuppressFinalize(this);
        }

        public void SetTimeInterval(DateTime startTime, DateTime stopTime, StartPosition startPosition = StartPosition.BeforeOrAtStartTime)
        {
            const string TimeIntervalFormat = "Set time interval {0:yyyy-MM-dd HH:mm:ss.fffffff} ({1}) - {2:yyyy-MM-dd HH:mm:ss.fffffff} ({3}). Position: {4}";
            log.Debug(TimeIntervalFormat, startTime, startTime.Kind, stopTime, stopTime.Kind, StartPositionConverter.ToText(startPosition));

            lock (syncRoot)
            {
                if (state != State.Stopped)
                {
                    throw new InvalidOperationException("Cannot set time interval when state is " + state);
                }

                currentStartTime = startTime;
                currentStopTime = stopTime;
                requestedStartPosition = startPosition;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed == false)
            {
                if (disposing)
                {
                    log.Debug("Disposing");

                    if (mediaBinaryReader != null)
                    {
                        mediaBinaryReader.Close();
                    }

                    if (indexBinaryReader != null)
                    {
                        indexBinaryReader.Close();
                    }
                }
            }

            isDisposed = true;
        }

        private static void PostCheckFrame(MediaFrame mediaFrame)
        {
            const string InvalidStartTimeKind = "Invalid start time kind detected. Expected Utc, found: {0}";

            // MinValue marks a frame without a time, so the UTC check is skipped for it.
            if (mediaFrame.StartTime != DateTime.MinValue)
            {
                if (mediaFrame.StartTime.Kind != DateTimeKind.Utc)
                {
                    throw new MediaException(InvalidStartTimeKind, mediaFrame.StartTime.Kind);
                }
            }
        }

        private MediaFrame HandleErrorWhenEndOfStream(Exception e)
        {
            log.Warn("Could not open subsequent recording file: {0}", e);
            return MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.Error);
        }

        private void CheckIsDisposed()
        {
            if (isDisposed)
            {
                log.Error("Object is disposed.");
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        /// <summary>
        /// Returns false when the searcher throws an IO or access error or finds no file for the
        /// start time. Any other exception propagates to the caller of Read.
        /// </summary>
        private bool LoadFirstFile()
        {
            RecordingStreamPair recordingStreamPair;
            try
            {
                recordingStreamPair = recordingStreamSearcher.GetRecordingStreamPair(currentStartTime);
            }
            catch (IOException e)
            {
                log.Warn("Could not open recording file: {0}", e);
                return false;
            }
            catch (UnauthorizedAccessException e)
            {
                log.Warn("Could not open recording file: {0}", e);
                return false;
            }

            if (recordingStreamPair == null)
            {
                return false;
            }

            LoadFileReaders(recordingStreamPair);

            // Positions the new reader at the interval start according to the requested
            // StartPosition.
            fileFormatReader.SetStartTime(currentStartTime, requestedStartPosition);

            return true;
        }

        private MediaFrame ReadNextFrame()
        {
            // A previous frame that started exactly at the stop time completes the interval. For
            // example, with a stop time of 10:00:05 and a last frame at 10:00:05, this returns
            // TimeIntervalEnded without reading further.
            if (latestFrame != null && latestFrame.StartTime == currentStopTime)
            {
                LoadFileReaders(null);
                return MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.TimeIntervalEnded);
            }

            MediaFrame mediaFrame;
            try
            {
                // A truncated or malformed file closes the readers and ends the stream as
                // EndedUnexpectedly.
                mediaFrame = fileFormatReader.Read();
            }
            catch (EndOfStreamException e)
            {
                log.Warn("Could not read media frame: {0}", e);
                LoadFileReaders(null);
                return MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.EndedUnexpectedly);
            }
            catch (MediaException e)
            {
                log.Warn("Could not read media frame: {0}", e);
                LoadFileReaders(null);
                return MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.EndedUnexpectedly);
            }

            if (mediaFrame.MajorFormat == MajorFormat.MediaType)
            {
                currentMediaType = (MediaTypeFrame)mediaFrame;
            }
            else if (mediaFrame.MajorFormat == MajorFormat.EndOfStream)
            {
                // Tries to continue in the next file. An end-of-stream frame returned from that
                // attempt ends the run here, and the readers are closed.
                mediaFrame = ReadWhenEndOfStream();

                if (mediaFrame.MajorFormat == MajorFormat.EndOfStream)
                {
                    LoadFileReaders(null);
                    return mediaFrame;
                }
            }
            // A frame past the stop time is dropped rather than returned. With a stop of 10:00:05,
            // a frame at 10:00:05.04 ends the stream as TimeIntervalEnded.
            if (mediaFrame.StartTime > currentStopTime)
            {
                LoadFileReaders(null);
                return MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.TimeIntervalEnded);
            }

            return mediaFrame;
        }

        /// <summary>
        /// Looks for the next file between the latest frame time and the stop time. If it cannot be
        /// opened, this returns an Error frame; if none exists, it returns EndedUnexpectedly.
        /// Otherwise it consumes the new file's media type frame and returns the key frame that
        /// follows it, so the repeated media type frame never reaches the caller.
        /// </summary>
        private MediaFrame ReadWhenEndOfStream()
        {
            try
            {
                RecordingStreamPair recordingStreamPair;
                try
                {
                    // Only errors opening the next file are caught here. Read errors in the new
                    // file are handled by the outer catch clauses.
                    recordingStreamPair = recordingStreamSearcher.GetNextRecordingStreamPair(latestFrameTime, currentStopTime);
                }
                catch (IOException e)
                {
                    return HandleErrorWhenEndOfStream(e);
                }
                catch (UnauthorizedAccessException e)
                {
                    return HandleErrorWhenEndOfStream(e);
                }

                // Passing null here only closes the old readers; otherwise the new pair replaces
                // them.
                LoadFileReaders(recordingStreamPair);

                if (recordingStreamPair == null)
                {
                    return MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.EndedUnexpectedly);
                }

                // Always read media type
                var mediaType = fileFormatReader.Read();
                // A change of media type between files is not carried across; the stream ends
                // instead.
                if (currentMediaType.HasSameContent(mediaType) == false)
                {
                    log.Debug("Ending stream because media type {0} has different content than {1}", mediaType, currentMediaType);

                    LoadFileReaders(null);
                    return MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.EndedUnexpectedly);
                }

                // Always read key frame
                var keyFrame = fileFormatReader.Read();
                // One data frame directly after the media type is skipped, and the frame after it
                // is returned.
                if (keyFrame.MajorFormat == MajorFormat.DataFrame)
                {
                    keyFrame = fileFormatReader.Read();
                }

                return keyFrame;
            }
            catch (EndOfStreamException e)
            {
                log.Warn("Could not read media frame: {0}", e);
                LoadFileReaders(null);
                return MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.EndedUnexpectedly);
            }
            catch (MediaException e)
            {
                log.Warn("Could not read media frame: {0}", e);
                LoadFileReaders(null);
                return MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.EndedUnexpectedly);
            }
        }

        /// <summary>
        /// Because the interval is reset, SetTimeInterval must be called again before the next
        /// Start to play a specific range.
        /// </summary>
        private void InternalEndStreaming()
        {
            CheckIsDisposed();

            lock (syncRoot)
            {
                CloseFileReaders();

                state = State.Stopped;

                currentStartTime = DateTime.MinValue;
                currentStopTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Old readers are always closed first, so at most one file pair is open at a time. Each
        /// new reader takes the current audio and video flags and is started before use.
        /// </summary>
        private void LoadFileReaders(RecordingStreamPair recordingStreamPair)
        {
            CloseFileReaders();

            if (recordingStreamPair != null)
            {
                indexBinaryReader = new BinaryReader(recordingStreamPair.IndexStream);
                indexFormatReader = new IndexFormatReader(indexBinaryReader);
                mediaBinaryReader = new BinaryReader(recordingStreamPair.MediaStream);
                mediaFormatReader = new MediaFormatReader(mediaBinaryReader);
                fileFormatReader = new FileFormatReader(mediaFormatReader, indexFormatReader, videoDataRateLimiter, videoFrameRateLimiter)
                {
                    IsVideoRequested = isVideoRequested,
                    IsAudioRequested = isAudioRequested
                };
                fileFormatReader.Start();
            }
        }

        /// <summary>
        /// Checking fileFormatReader alone is enough because all five reader fields are set
        /// together. Each base stream is flushed before its reader is closed.
        /// </summary>
        private void CloseFileReaders()
        {
            if (fileFormatReader != null)
            {
                fileFormatReader = null;
                mediaFormatReader = null;
                mediaBinaryReader.BaseStream.Flush();
                mediaBinaryReader.Close();
                mediaBinaryReader = null;
                indexFormatReader = null;
                indexBinaryReader.BaseStream.Flush();
                indexBinaryReader.Close();
                indexBinaryReader = null;
            }
        }

        enum State
        {
            Stopped,
            Started
        }
    }
}
