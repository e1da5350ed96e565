/*
 * Writes a stream of media frames into a series of paired media and index files, starting a new
 * pair when the splitting strategy asks for it or when the media type changes. Start opens the
 * first pair from the stream provider, Write validates each frame and passes it to a
 * FileFormatWriter, and Stop closes the current pair. A break closes the writers, opens fresh ones
 * and rewrites the saved media type, stream info and configuration frames, so each file begins
 * with its own header frames. All state is guarded by syncRoot, and the inner writer's events are
 * re-raised as this object's events.
 */
using System;
using System.Globalization;
using System.IO;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;

namespace AcsCore.MediaFileFormat
{
	public class MultipleFileWriter : IMultipleFileWriter
	{
		private readonly IRecordingStreamProvider recordingStreamProvider;
		/// <summary>
		/// Each instance gets its own logger.
		/// </summary>
		private readonly ILog log = Log.Create();
		private readonly object syncRoot = new object();
		private readonly IFileSplittingStrategyExtended fileSplittingStrategy;
		private bool isDisposed;
		private State state;
		private FileFormatWriter fileFormatWriter;
		private BinaryWriter mediaBinaryWriter;
		private IMediaFormatWriter mediaFormatWriter;
		private BinaryWriter indexBinaryWriter;
		private IIndexFormatWriter indexFormatWriter;
		/// <summary>
		/// The latest MediaType frame. It is null only between Start and the first frame, which
		/// must be a MediaType frame.
		/// </summary>
		private MediaTypeFrame mediaTypeFrame;
		private MediaFrame streamInfoFrame;
		private MediaFrame configurationFrame;
		/// <summary>
		/// Per-track timestamp of the last frame written. Null means the next video frame must be a
		/// sync point.
		/// </summary>
		private DateTime? lastVideoTime;
		private DateTime? lastAudioTime;
		/// <summary>
		/// Set once the strategy asks for a split. Cleared when new writers start, so the break
		/// waits for a suitable video frame.
		/// </summary>
		private bool isFileBreakPending;
		/// <summary>
		/// Reported to FileWritingStarted listeners; false for the first file after Start and true
		/// after any break.
		/// </summary>
		private bool anyFileBreakSinceStart;

		public MultipleFileWriter(IRecordingStreamProvider recordingStreamProvider, IFileSplittingStrategy fileSplittingStrategy)
			: this(recordingStreamProvider, new InternalFileSplittingStrategyExtended(fileSplittingStrategy))
		{
		}

		public MultipleFileWriter(IRecordingStreamProvider recordingStreamProvider, IFileSplittingStrategyExtended fileSplittingStrategy)
		{
			log.Debug("Constructing");
			this.recordingStreamProvider = recordingStreamProvider;
			this.fileSplittingStrategy = fileSplittingStrategy;
			// Empty handlers let the events be raised without a null check.
			FileWritingStarted += delegate { };
			FileWritingStopped += delegate { };
			FileClosed += delegate { };
			FrameWritingBegin += delegate { };
			FrameWritingEnd += delegate { };
			state = State.Stopped;
		}

		public event EventHandler<FileWritingStartedEventArgs> FileWritingStarted;
		public event EventHandler<FileWritingStoppedEventArgs> FileWritingStopped;
		public event EventHandler<FileClosedEventArgs> FileClosed;
		public event EventHandler<FrameWritingBeginEventArgs> FrameWritingBegin;
		public event EventHandler<EventArgs> FrameWritingEnd;

		public void Flush()
		{
			log.Debug("Flush");
			ThrowIfDisposed();
			lock (syncRoot)
			{
				if (state != State.Started)
				{
					log.Debug("Ignoring flush because state is {0}", state);
					return;
				}
				try
				{
					fileFormatWriter.Flush();
				}
				catch (MediaException e)
				{
					log.Warn("Could not flush data to recording files: {0}", e);
				}
			}
		}

		public void Write(MediaFrame mediaFrame)
		{
			Parameter.RequiresNotNull(mediaFrame, "mediaFrame");
			ThrowIfDisposed();

			lock (syncRoot)
			{
				if (state != State.Started)
				{
					log.Debug("Ignoring write because state is {0}", state);
					return;
				}

				log.Trace("Write {0}", mediaFrame);
				WriteArgumentChecks(mediaFrame);
				// This is computed before mediaTypeFrame is replaced, so the first MediaType frame
				// after Start is written normally and only later ones count as a change.
				bool isMediaTypeChange = mediaTypeFrame != null && mediaFrame.MajorFormat == MajorFormat.MediaType;
				if (mediaFrame.MajorFormat == MajorFormat.MediaType)
				{
					mediaTypeFrame = (MediaTypeFrame)mediaFrame;
				}

				if (isMediaTypeChange)
				{
					log.Info("Breaking files due to change in media type.");
					// If the provider raises RenewalRequested on this thread, the handler
					// re-enters syncRoot, which Monitor allows, and breaks the files before the
					// new media type frame is written.
					recordingStreamProvider.RequestRenewal();
					fileFormatWriter.Write(mediaFrame);
					// Clearing both times forces the next video frame to be a sync point and lets
					// the timestamps restart in the new section.
					lastVideoTime = null;
					lastAudioTime = null;
					return;
				}

				// The media-type path above returns before this check, so only other frames are
				// checked against the previous times.
				CheckTimestamps(mediaFrame);

				if (mediaFrame.MajorFormat == MajorFormat.Text)
				{
					streamInfoFrame = mediaFrame;
				}

				if (mediaFrame.MajorFormat == MajorFormat.Configuration)
				{
					configurationFrame = mediaFrame;
				}

				// Any break happens before the frame is written, so a video sync point that
				// triggers a break becomes the first video frame of the new file.
				BreakFilesIfNecessary(mediaFrame);
				fileFormatWriter.Write(mediaFrame);
				// The split check runs after each write, so the size decision reflects the frame
				// just written.
				UpdateFileBreakPendingFlag();

				if (mediaFrame.MajorFormat == MajorFormat.Video)
				{
					lastVideoTime = mediaFrame.StartTime;
				}
				else if (mediaFrame.MajorFormat == MajorFormat.Audio)
				{
					lastAudioTime = mediaFrame.StartTime;
				}
			}
		}

		public void Start()
		{
			ThrowIfDisposed();
			log.Debug("Start");

			lock (syncRoot)
			{
				if (state != State.Stopped)
				{
					throw new InvalidOperationException("Cannot start when state is " + state);
				}

				mediaTypeFrame = null;
				streamInfoFrame = null;
				configurationFrame = null;
				lastVideoTime = null;
				lastAudioTime = null;
				anyFileBreakSinceStart = false;

				// If this throws, StartFileWriters has already cleaned up, and state stays
				// Stopped.
				StartFileWriters();

				state = State.Started;
				// The handler is subscribed only after the writers are running, so a renewal
				// cannot arrive for a half-started writer.
				recordingStreamProvider.RenewalRequested += OnRecordingStreamProviderOnRenewalRequested;
			}
		}

		public void Stop()
		{
			ThrowIfDisposed();
			log.Debug("Stop");
			recordingStreamProvider.RenewalRequested -= OnRecordingStreamProviderOnRenewalRequested;

			lock (syncRoot)
			{
				if (state != State.Started)
				{
					log.Debug("Ignoring stop because state is {0}", state);
					return;
				}

				state = State.Stopped;
				StopFileWriters();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!isDisposed)
			{
				if (disposing)
				{
					DisposeManagedResources();
				}
				isDisposed = true;
			}
		}

		private void DisposeManagedResources()
		{
			log.Debug("Disposing");
			// Stop closes the writers it still holds; the checks below close any binary writer
			// that is still open.
			Stop();

			if (mediaBinaryWriter != null)
			{
				try
				{
					mediaBinaryWriter.Close();
				}
				catch (IOException e)
				{
					log.Warn("Could not close media file: {0}", e);
				}
			}

			if (indexBinaryWriter != null)
			{
				try
				{
					indexBinaryWriter.Close();
				}
				catch (IOException e)
				{
					log.Warn("Could not close media file: {0}", e);
				}
			}
		}

		private void ThrowIfDisposed()
		{
			if (isDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
		}

		private void OnRecordingStreamProviderOnRenewalRequested(object sender, EventArgs e)
		{
			lock (syncRoot)
			{
				if (state == State.Started)
				{
					BreakFiles();
				}
			}
		}

		private void CloseIndexBinaryWriter()
		{
			indexFormatWriter = null;

			try
			{
				indexBinaryWriter.Close();
			}
			catch (IOException e)
			{
				log.Warn("Could not close index file: {0}", e);
			}

			indexBinaryWriter = null;
		}

		/// <summary>
		/// Rejects frames that would leave a file without a leading MediaType frame, and
		/// configuration frames marked as sync points.
		/// </summary>
		private void WriteArgumentChecks(MediaFrame mediaFrame)
		{
			if (mediaFrame == null)
			{
				throw new ArgumentNullException("mediaFrame");
			}
			if (mediaTypeFrame == null && mediaFrame.MajorFormat != MajorFormat.MediaType)
			{
				throw new ArgumentException("MajorFormat of first frame in section must be MediaType. Found " + mediaFrame.MajorFormat, "mediaFrame");
			}
			if (mediaFrame.MajorFormat == MajorFormat.Configuration && mediaFrame.IsSyncPoint)
			{
				throw new ArgumentException("Configuration frame must not be sync point.");
			}
		}

		/// <summary>
		/// Timestamps must rise strictly per track; for example, a second video frame at the same
		/// StartTime as the last one throws. Audio has no sync-point rule.
		/// </summary>
		private void CheckTimestamps(MediaFrame mediaFrame)
		{
			if (mediaFrame.MajorFormat == MajorFormat.Video)
			{
				if (lastVideoTime == null && !mediaFrame.IsSyncPoint)
				{
					throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "First video frame must be sync point."), "mediaFrame");
				}
				if (lastVideoTime != null && mediaFrame.StartTime <= lastVideoTime)
				{
					throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Video timestamp ({0:HH:mm:ss.fffffff}) is less than or equal to previous video timestamp: ({1:HH:mm:ss.fffffff})", mediaFrame.StartTime, lastVideoTime), "mediaFrame");
				}
			}
			if (mediaFrame.MajorFormat == MajorFormat.Audio)
			{
				if (lastAudioTime != null && mediaFrame.StartTime <= lastAudioTime)
				{
					throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Audio timestamp ({0:HH:mm:ss.fffffff}) is less than or equal to previous audio timestamp: ({1:HH:mm:ss.fffffff})", mediaFrame.StartTime, lastAudioTime), "mediaFrame");
				}
			}
		}

		private void UpdateFileBreakPendingFlag()
		{
			// A null StartTime on the format writer skips the strategy check.
			if (fileFormatWriter.StartTime != null && fileSplittingStrategy.ShouldSplitFile(mediaFormatWriter))
			{
				isFileBreakPending = true;
				log.Trace("File break is pending due to large file size.");
			}
		}

		private void BreakFilesIfNecessary(MediaFrame mediaFrame)
		{
			// Only video frames can trigger a pending break, so audio and text keep going to the
			// current file until a suitable video frame arrives.
			if (isFileBreakPending && mediaFrame.MajorFormat == MajorFormat.Video)
			{
				// A forced break without a sync point renews the files the same way, then refuses
				// the frame.
				if (mediaFrame.IsSyncPoint || fileSplittingStrategy.MustSplitFile(mediaFormatWriter))
				{
					if (mediaFrame.IsSyncPoint)
					{
						log.Debug("Breaking index and media files after receiving a video sync point.");
					}
					else
					{
						log.Warn("Breaking index and media files without receiving a video sync point.");
					}
					// The header frames below are written after the renewal so the new file starts
					// with them.
					recordingStreamProvider.RequestRenewal();
					fileFormatWriter.Write(mediaTypeFrame);
					if (streamInfoFrame != null)
					{
						fileFormatWriter.Write(streamInfoFrame);
					}
					if (configurationFrame != null)
					{
						fileFormatWriter.Write(configurationFrame);
					}
					// With the wrapping strategy, MustSplitFile is always false, so this branch is
					// reached only when the strategy supplied directly forces it.
					if (!mediaFrame.IsSyncPoint)
					{
						throw new MediaException("Must break index and media files without receiving a video sync point.");
					}
				}
			}
		}

		private void BreakFiles()
		{
			StopFileWriters();
			StartFileWriters();
			// Set after the new writers start.
			anyFileBreakSinceStart = true;
		}

		/// <summary>
		/// Both binary writers must be null, so the old writers have to be stopped first;
		/// BreakFiles does this by calling StopFileWriters.
		/// </summary>
		private void StartFileWriters()
		{
			if (mediaBinaryWriter != null)
			{
				throw new MediaException("File writers are not correctly stopped.");
			}

			if (indexBinaryWriter != null)
			{
				throw new MediaException("File writers are not correctly stopped.");
			}

			try
			{
				try
				{
					mediaBinaryWriter = new BinaryWriter(recordingStreamProvider.ProvideMediaStream());
					mediaFormatWriter = new MediaFormatWriter(mediaBinaryWriter);

					indexBinaryWriter = new BinaryWriter(recordingStreamProvider.ProvideIndexStream());
					indexFormatWriter = new IndexFormatWriter(indexBinaryWriter);
				}
				catch (IOException innerException)
				{
					throw new MediaException("Could not start file writers.", innerException);
				}
				catch (UnauthorizedAccessException innerException)
				{
					throw new MediaException("Could not start file writers.", innerException);
				}

				// The writer id comes from the provider after both streams have been opened.
				fileFormatWriter = new FileFormatWriter(recordingStreamProvider.CurrentFileWriterId, mediaFormatWriter, indexFormatWriter);
				log.Debug("file writer is assigned");

				fileFormatWriter.FileWritingStarted += FileWritingStartedHandler;
				fileFormatWriter.FileWritingStopped += FileWritingStoppedHandler;
				fileFormatWriter.FrameWritingBegin += FrameWritingBeginHandler;
				fileFormatWriter.FrameWritingEnd += FrameWritingEndHandler;

				fileFormatWriter.Start();
				// A pending break is cleared once a new pair of files is open.
				isFileBreakPending = false;
			}
			catch (MediaException)
			{
				// On any failure the object returns to Stopped and stops listening for renewals.
				// StopFileWriters acts only if a format writer exists, so the checks below close
				// any binary writer opened before the failure. The exception is then rethrown.
				log.Info("Close resources");
				state = State.Stopped;
				recordingStreamProvider.RenewalRequested -= OnRecordingStreamProviderOnRenewalRequested;
				StopFileWriters();
				if (indexBinaryWriter != null)
				{
					CloseIndexBinaryWriter();
				}
				if (mediaBinaryWriter != null)
				{
					CloseMediaBinaryWriter();
				}
				recordingStreamProvider.ResetStreams();
				throw;
			}
		}

		private void FileWritingStartedHandler(object sender, FileWritingEventArgs e)
		{
			FileFormatWriter writer = (FileFormatWriter)sender;
			// Needs a MediaType frame with a video type; a missing audio type is reported as
			// AudioEncoding.Unknown, and a missing VideoInfo gives a null matrix.
			TelvonexMediaTypeArray mediaTypeArray = TelvonexMediaTypeArray.Parse(mediaTypeFrame.GetData());
			TelvonexMediaType videoMediaType = mediaTypeArray.VideoMediaType;
			TelvonexMediaType audioMediaType = mediaTypeArray.AudioMediaType;
			VideoTransformationMatrix matrix = null;
			if (writer.VideoInfo != null)
			{
				matrix = writer.VideoInfo.TransformationMatrix;
			}
			AudioEncoding encoding = (audioMediaType == null) ? AudioEncoding.Unknown : audioMediaType.AudioEncoding;
			Asserter.Requires(videoMediaType != null);
			FileWritingStartedEventArgs eventArgs = new FileWritingStartedEventArgs(writer.FileWriterId, e.Timestamp, anyFileBreakSinceStart, videoMediaType.VideoEncoding, videoMediaType.Width, videoMediaType.Height, encoding, matrix);
			FileWritingStarted(this, eventArgs);
		}

		private void FileWritingStoppedHandler(object sender, FileWritingEventArgs e)
		{
			FileFormatWriter writer = (FileFormatWriter)sender;
			// Carries the video frame count of the writer being stopped.
			FileWritingStoppedEventArgs eventArgs = new FileWritingStoppedEventArgs(writer.FileWriterId, e.Timestamp, writer.VideoFrameCounter);
			FileWritingStopped(this, eventArgs);
		}

		private void FrameWritingBeginHandler(object sender, FrameWritingBeginEventArgs e)
		{
			FrameWritingBegin(this, e);
		}

		private void FrameWritingEndHandler(object sender, EventArgs e)
		{
			FrameWritingEnd(this, e);
		}

		/// <summary>
		/// Does nothing when no format writer is open. The streams are reset, the writer is stopped
		/// while its handlers are still attached so stop events can still be forwarded, then the
		/// files are closed. FileClosed is raised last, using the id saved before the field was
		/// cleared.
		/// </summary>
		private void StopFileWriters()
		{
			log.Debug("Stopping file writers");
			if (fileFormatWriter != null)
			{
				recordingStreamProvider.ResetStreams();
				FileFormatWriter closedFileWriter = fileFormatWriter;

				fileFormatWriter.Stop();
				fileFormatWriter.FileWritingStarted -= FileWritingStartedHandler;
				fileFormatWriter.FileWritingStopped -= FileWritingStoppedHandler;
				fileFormatWriter.FrameWritingBegin -= FrameWritingBeginHandler;
				fileFormatWriter.FrameWritingEnd -= FrameWritingEndHandler;
				fileFormatWriter = null;

				CloseMediaBinaryWriter();
				CloseIndexBinaryWriter();

				FileClosed(this, new FileClosedEventArgs(closedFileWriter.FileWriterId));
			}
		}

		private void CloseMediaBinaryWriter()
		{
			mediaFormatWriter = null;
			try
			{
				mediaBinaryWriter.Close();
			}
			catch (IOException e)
			{
				log.Warn("Could not close media file: {0}", e);
			}
			mediaBinaryWriter = null;
		}

		private enum State
		{
			Stopped,
			Started
		}

		/// <summary>
		/// Adapts a plain splitting strategy. Because MustSplitFile always returns false, a pending
		/// split waits for a video sync point.
		/// </summary>
		private class InternalFileSplittingStrategyExtended : IFileSplittingStrategyExtended
		{
			private readonly IFileSplittingStrategy strategy;

			public InternalFileSplittingStrategyExtended(IFileSplittingStrategy strategy)
			{
				this.strategy = strategy;
			}

			public bool ShouldSplitFile(IMediaFormatWriter writer)
			{
				return strategy.ShouldSplitFile(writer);
			}

			public bool MustSplitFile(IMediaFormatWriter writer)
			{
				return false;
			}
		}
	}
}
