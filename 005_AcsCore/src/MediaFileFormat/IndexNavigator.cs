/*
 * Steps through the frames of one index section as a state machine and returns their frame indexes
 * in playback order. LoadFirstSection or LoadSection picks the current section and the start time.
 * It then resets the state to MediaType, or to Idle when no section is found. Each GetNextFrame
 * call returns one frame, in this order: the section's first frame, any configuration and
 * application frames, a sync point frame near the start time, then the frames that follow it. All
 * frame lookups go through an IndexSearcher built on the same reader. While video is requested,
 * video frames after the first go through the optional data-rate and frame-rate limiters, which
 * record whether each one is kept or dropped.
 */
namespace AcsCore.MediaFileFormat
{
	using System;

	using Telvonex.Core.Contracts;
	using Telvonex.Core.Logging;
	using Telvonex.MediaStreaming;

	public class IndexNavigator
	{
		#region Nested Types

		/// <summary>
		/// Tells GetNextFrame what to read on its next call. MediaType reads the section's first
		/// frame. StreamInfo and Configuration read one more leading frame and branch on its major
		/// format. FirstMedia searches for the starting sync point, and SubsequentMedia steps
		/// forward from latestFrameHeader. Idle means no section is loaded.
		/// </summary>
		private enum NextFrameState
		{
			Idle,
			MediaType,
			Configuration,
			StreamInfo,
			FirstMedia,
			SubsequentMedia,
		}

		#endregion // Nested Types

		#region Fields

		private readonly IIndexFormatReader indexFormatReader;
		private readonly IndexSearcher indexSearcher;
		private readonly MediaFrameDataRateLimiter videoDataRateLimiter;
		private readonly MediaFrameRateLimiter videoFrameRateLimiter;

		/// <summary>
		/// The time the first media frame is searched around. It is MaxValue until a load call, and
		/// MinValue when LoadFirstSection finds no section.
		/// </summary>
		private DateTime startTime;
		private bool isVideoRequested;
		private bool isAudioRequested;
		/// <summary>
		/// The section that all frame searches are limited to. It is set only through
		/// SetCurrentSectionHeader, so the state and latestFrameHeader reset together with it.
		/// </summary>
		private IndexSectionHeader currentSectionHeader;
		private NextFrameState nextFrameState;
		/// <summary>
		/// Cursor for stepping forward or back. It is null right after a section change and after
		/// GetPreviousFrame runs past the section start.
		/// </summary>
		private IndexFrameHeader latestFrameHeader;
		/// <summary>
		/// True selects the sync point at or before startTime; false selects the first one strictly
		/// after it.
		/// </summary>
		private bool isStartTimeIncluded;

		private readonly ILog log = Log.Create();

		#endregion // Fields

		#region Constructors

		/// <summary>
		/// Both limiters are optional, and even when given they only act on index format version 1
		/// or later. Video and audio both start out requested.
		/// </summary>
		public IndexNavigator(
			IIndexFormatReader indexFormatReader,
			MediaFrameDataRateLimiter videoDataRateLimiter = null,
			MediaFrameRateLimiter videoFrameRateLimiter = null)
		{
			Parameter.RequiresNotNull(indexFormatReader, "indexFormatReader");

			this.log.Debug("Constructing");

			this.indexFormatReader = indexFormatReader;
			this.videoDataRateLimiter = videoDataRateLimiter;
			this.videoFrameRateLimiter = videoFrameRateLimiter;
			this.indexSearcher = new IndexSearcher(indexFormatReader);

			this.isVideoRequested = true;
			this.isAudioRequested = true;

			this.startTime = DateTime.MaxValue;
			this.nextFrameState = NextFrameState.Idle;
		}

		#endregion // Constructors

		#region Properties

		public bool IsVideoRequested
		{
			get { return this.isVideoRequested; }

			set
			{
				// Keeps at least one of video and audio requested: clearing video while audio is
				// already off throws and leaves the value unchanged.
				if (!value && !this.isAudioRequested)
					throw new InvalidOperationException("Video or audio must be requested.");

				this.isVideoRequested = value;
			}
		}

		public bool IsAudioRequested
		{
			get { return this.isAudioRequested; }

			set
			{
				if (!value && !this.isVideoRequested)
					throw new InvalidOperationException("Video or audio must be requested.");

				this.isAudioRequested = value;
			}
		}

		/// <summary>
		/// Limiting needs both a limiter and index format version 1 or later; on version 0 the
		/// limiter is never asked or updated.
		/// </summary>
		private bool IsVideoDataRateLimitActive
		{
			get { return this.videoDataRateLimiter != null && this.indexFormatReader.FormatVersion >= 1; }
		}

		private bool IsVideoFrameRateLimitActive
		{
			get { return this.videoFrameRateLimiter != null && this.indexFormatReader.FormatVersion >= 1; }
		}

		#endregion // Properties

		#region Methods

		/// <summary>
		/// Uses the first section's own start time as startTime, so the first media frame is the
		/// sync point at or before the section start. Returns false and leaves the state Idle when
		/// the index has no sections.
		/// </summary>
		public bool LoadFirstSection()
		{
			this.isStartTimeIncluded = true;

			SetCurrentSectionHeader(this.indexSearcher.GetFirstSectionHeader());

			bool sectionLoaded;

			if (this.currentSectionHeader == null)
			{
				this.log.Debug("No section header found");
				this.startTime = DateTime.MinValue;
				sectionLoaded = false;
			}
			else
			{
				this.startTime = this.currentSectionHeader.StartTime;
				sectionLoaded = true;
			}

			this.log.Debug("Start time {0:yyyy-MM-dd HH:mm:ss.fffffff}", this.startTime);

			return sectionLoaded;
		}

		/// <summary>
		/// Only the two listed start positions are accepted. startTime is set even when no section
		/// covers time; in that case the state becomes Idle and false is returned.
		/// </summary>
		public bool LoadSection(DateTime time, StartPosition startPosition)
		{
			Parameter.Requires(
				startPosition == StartPosition.BeforeOrAtStartTime || startPosition == StartPosition.AfterStartTime);

			this.log.Debug(
				"Load section using start time {0:yyyy-MM-dd HH:mm:ss.fffffff}, start position: {1}",
				time, StartPositionConverter.ToText(startPosition));

			this.startTime = time;
			this.isStartTimeIncluded = (startPosition == StartPosition.BeforeOrAtStartTime);

			IndexSectionHeader sectionHeader = this.indexSearcher.GetSectionHeader(time);

			SetCurrentSectionHeader(sectionHeader);

			this.log.Debug("Start time {0:yyyy-MM-dd HH:mm:ss.fffffff}", this.startTime);

			return sectionHeader != null;
		}

		/// <summary>
		/// Returns null when Idle or when the current section has no further matching frame. It
		/// never moves on to the next section by itself.
		/// </summary>
		public Int64? GetNextFrame()
		{
			Int64? frameIndex;

			switch (this.nextFrameState)
			{
				case NextFrameState.Idle:
					frameIndex = null;
					break;

				case NextFrameState.MediaType:
					// The first frame of a section is returned as it is; its major format is not
					// checked here.
					this.latestFrameHeader = this.indexFormatReader.GetFrameHeader(this.currentSectionHeader.FrameHeadersOffset);
					frameIndex = this.latestFrameHeader.Index;
					this.nextFrameState = NextFrameState.StreamInfo;
					break;

				case NextFrameState.StreamInfo:
					frameIndex = GetNextFrameWhenStateIsStreamInfo();
					break;

				case NextFrameState.Configuration:
					frameIndex = GetNextFrameWhenStateIsConfiguration();
					break;

				// Reached after an application frame or after GetPreviousFrame ran past the
				// section start. The sync point search starts again from the section's first
				// frame.
				case NextFrameState.FirstMedia:
					frameIndex = ReadFirstMediaFrame();
					this.nextFrameState = NextFrameState.SubsequentMedia;
					break;

				case NextFrameState.SubsequentMedia:
					frameIndex = ReadSubsequentMediaFrame();
					break;

				default:
					throw new MediaException("Invalid next frame state: {0}", this.nextFrameState);
			}

			return frameIndex;
		}

		/// <summary>
		/// Before any media frame has been returned, stepping back jumps to the last frame of the
		/// last section and replaces the current section. From SubsequentMedia it steps back one
		/// frame of any major format. At the section start it returns null and switches to
		/// FirstMedia. A following GetNextFrame then searches the start sync point again, and a
		/// following GetPreviousFrame jumps to the last frame of the last section.
		/// </summary>
		public Int64? GetPreviousFrame()
		{
			switch (this.nextFrameState)
			{
				case NextFrameState.Idle:
					return null;

				case NextFrameState.MediaType:
				case NextFrameState.Configuration:
				case NextFrameState.StreamInfo:
				case NextFrameState.FirstMedia:
					SetCurrentSectionHeader(this.indexSearcher.GetLastSectionHeader());
					this.latestFrameHeader = this.indexSearcher.GetLastFrame(this.currentSectionHeader);
					this.nextFrameState = NextFrameState.SubsequentMedia;
					return this.latestFrameHeader.Index;

				case NextFrameState.SubsequentMedia:
					this.latestFrameHeader = this.indexSearcher.GetPreviousFrame(this.currentSectionHeader, this.latestFrameHeader);
					if (this.latestFrameHeader != null)
					{
						return this.latestFrameHeader.Index;
					}
					else
					{
						// Flag beginning of section
						this.nextFrameState = NextFrameState.FirstMedia;
					}
					return null;

				default:
					throw new MediaException("Invalid next frame state: {0}", this.nextFrameState);
			}
		}

		/// <summary>
		/// Reads the frame after the first one. Configuration and application frames are returned
		/// as they are. When the frame is already media, it is not returned itself;
		/// ReadFirstMediaFrame searches the section for the sync point by start time instead.
		/// </summary>
		private Int64? GetNextFrameWhenStateIsStreamInfo()
		{
			this.latestFrameHeader = this.indexFormatReader.GetFrameHeader(this.latestFrameHeader.NextFrameOffset);

			Int64? frameIndex;

			switch (this.latestFrameHeader.MajorFormat)
			{
				case MajorFormat.Configuration:
					frameIndex = this.latestFrameHeader.Index;
					this.nextFrameState = NextFrameState.Configuration;
					break;

				case MajorFormat.Application:
					frameIndex = this.latestFrameHeader.Index;
					this.nextFrameState = NextFrameState.FirstMedia;
					break;

				case MajorFormat.Video:
				case MajorFormat.Audio:
					frameIndex = ReadFirstMediaFrame();
					this.nextFrameState = NextFrameState.SubsequentMedia;
					break;

				default:
					throw new MediaException("Found unexpected major type: {0}", this.latestFrameHeader.MajorFormat);
			}

			return frameIndex;
		}

		/// <summary>
		/// Works like the stream-info step, except that a second configuration frame is not
		/// accepted and throws.
		/// </summary>
		private Int64? GetNextFrameWhenStateIsConfiguration()
		{
			this.latestFrameHeader = this.indexFormatReader.GetFrameHeader(this.latestFrameHeader.NextFrameOffset);

			Int64? frameIndex;

			switch (this.latestFrameHeader.MajorFormat)
			{
				case MajorFormat.Application:
					frameIndex = this.latestFrameHeader.Index;
					this.nextFrameState = NextFrameState.FirstMedia;
					break;

				case MajorFormat.Video:
				case MajorFormat.Audio:
					frameIndex = ReadFirstMediaFrame();
					this.nextFrameState = NextFrameState.SubsequentMedia;
					break;

				default:
					throw new MediaException("Found unexpected major type: {0}", this.latestFrameHeader.MajorFormat);
			}

			return frameIndex;
		}

		/// <summary>
		/// Clearing latestFrameHeader makes the next forward step restart from the section's first
		/// frame.
		/// </summary>
		private void SetCurrentSectionHeader(IndexSectionHeader sectionHeader)
		{
			this.currentSectionHeader = sectionHeader;
			this.nextFrameState = (this.currentSectionHeader != null) ? NextFrameState.MediaType : NextFrameState.Idle;
			this.latestFrameHeader = null;
		}

		/// <summary>
		/// Searches video sync points when video is requested, otherwise audio. A found video frame
		/// is added to the active limiters without asking them, so the start frame is never dropped
		/// and the limiters see it before any later frame is judged.
		/// </summary>
		private Int64? ReadFirstMediaFrame()
		{
			MajorFormat firstMajorFormat = this.isVideoRequested ? MajorFormat.Video : MajorFormat.Audio;

			this.latestFrameHeader = this.isStartTimeIncluded
				? FindPrecedingSyncPointFrame(firstMajorFormat)
				: FindNextSyncPointFrame(firstMajorFormat);

			// Only the search after startTime can give null here; the at-or-before search throws
			// instead.
			if (this.latestFrameHeader == null)
				return null;

			this.log.Trace("Read sync point frame: {0}", this.latestFrameHeader);

			if (this.latestFrameHeader.MajorFormat == MajorFormat.Video)
			{
				if (this.IsVideoDataRateLimitActive)
					this.videoDataRateLimiter.Include(
						this.latestFrameHeader.Time, this.latestFrameHeader.IsSyncPoint, (Int32)this.latestFrameHeader.MediaSize);

				if (this.IsVideoFrameRateLimitActive)
					this.videoFrameRateLimiter.Include(
						this.latestFrameHeader.Time, this.latestFrameHeader.IsSyncPoint);
			}

			return this.latestFrameHeader.Index;
		}

		/// <summary>
		/// Example: with video sync points at 5 s and 15 s and a start time of 10 s, the 5 s frame
		/// is chosen. If the first sync point is at 15 s, that later frame is returned rather than
		/// none.
		/// </summary>
		private IndexFrameHeader FindPrecedingSyncPointFrame(MajorFormat firstMajorFormat)
		{
			this.latestFrameHeader = this.indexSearcher.GetSyncPointFrame(
				this.currentSectionHeader, firstMajorFormat, this.startTime);

			if (this.latestFrameHeader == null)
				throw new MediaException(
					"Could not find initial sync point header using major format {0} and start time {1:yyyy-MM-dd HH:mm:ss.fffffff}",
					firstMajorFormat,
					this.startTime);

			return this.latestFrameHeader;
		}

		private IndexFrameHeader FindNextSyncPointFrame(MajorFormat firstMajorFormat)
		{
			return this.indexSearcher.GetNextSyncPointFrame(
				this.currentSectionHeader, firstMajorFormat, this.startTime);
		}

		/// <summary>
		/// With video requested, frames of both types pass through the filter loop. In audio-only
		/// mode the searcher is asked for the next audio frame directly, so the limiters are not
		/// involved.
		/// </summary>
		private Int64? ReadSubsequentMediaFrame()
		{
			this.latestFrameHeader = this.isVideoRequested
				? ReadSubsequentVideoOrAudioFrame(this.latestFrameHeader)
				: this.indexSearcher.GetNextFrame(this.currentSectionHeader, this.latestFrameHeader, MajorFormat.Audio);

			if (this.latestFrameHeader == null)
				return null;

			this.log.Trace("Read: {0}", this.latestFrameHeader);

			return this.latestFrameHeader.Index;
		}

		/// <summary>
		/// Steps forward until a frame is accepted. Video frames must pass ShouldUseVideoFrame;
		/// audio frames only need audio to be requested. Any other major format fails an assertion,
		/// and null is returned after the section's last frame.
		/// </summary>
		private IndexFrameHeader ReadSubsequentVideoOrAudioFrame(IndexFrameHeader currentIndexFrameHeader)
		{
			bool shouldLookForNext = true;
			IndexFrameHeader nextIndexFrameHeader = currentIndexFrameHeader;

			while (shouldLookForNext)
			{
				nextIndexFrameHeader = this.indexSearcher.GetNextFrame(
					this.currentSectionHeader, nextIndexFrameHeader);

				// If there exist no more frames in index section we must break!
				if (nextIndexFrameHeader == null)
				{
					break;
				}

				switch (nextIndexFrameHeader.MajorFormat)
				{
					case MajorFormat.Video:
						shouldLookForNext = !ShouldUseVideoFrame(nextIndexFrameHeader);
						break;

					case MajorFormat.Audio:
						shouldLookForNext = !this.isAudioRequested;
						break;

					default:
						throw Asserter.FailException();
				}
			}

			return nextIndexFrameHeader;
		}

		/// <summary>
		/// Each active limiter is asked once, then every active limiter records the joint outcome:
		/// Include when both allow, Exclude when either refuses. For example, if the data-rate
		/// limiter allows a frame but the frame-rate limiter refuses it, both record an Exclude. A
		/// second call for the same frame would record it twice, so the loop calls this once per
		/// frame.
		/// </summary>
		private bool ShouldUseVideoFrame(IndexFrameHeader indexFrameHeader)
		{
			Parameter.Requires(indexFrameHeader.MajorFormat == MajorFormat.Video);

			bool shouldExcludeBasedOnVideoDataRateLimit = this.IsVideoDataRateLimitActive &&
				!this.videoDataRateLimiter.ShouldInclude(
				indexFrameHeader.Time, indexFrameHeader.IsSyncPoint, (Int32)indexFrameHeader.MediaSize);
			bool shouldExcludeBasedOnVideoFrameRateLimit = this.IsVideoFrameRateLimitActive &&
				!this.videoFrameRateLimiter.ShouldInclude(indexFrameHeader.Time, indexFrameHeader.IsSyncPoint);

			bool shouldIncludeBasedOnVideoDataRateLimit = !shouldExcludeBasedOnVideoDataRateLimit;
			bool shouldIncludeBasedOnVideoFrameRateLimit = !shouldExcludeBasedOnVideoFrameRateLimit;

			bool shouldUseVideoFrame = shouldIncludeBasedOnVideoDataRateLimit && shouldIncludeBasedOnVideoFrameRateLimit;

			if (shouldIncludeBasedOnVideoDataRateLimit && shouldIncludeBasedOnVideoFrameRateLimit)
			{
				if (this.IsVideoDataRateLimitActive)
					this.videoDataRateLimiter.Include(
						indexFrameHeader.Time, indexFrameHeader.IsSyncPoint, (Int32)indexFrameHeader.MediaSize);

				if (this.IsVideoFrameRateLimitActive)
				{
					this.videoFrameRateLimiter.Include(
						indexFrameHeader.Time, indexFrameHeader.IsSyncPoint);

					return shouldUseVideoFrame;
				}
			}
			else
			{
				if (this.IsVideoDataRateLimitActive)
					this.videoDataRateLimiter.Exclude(
						indexFrameHeader.Time, indexFrameHeader.IsSyncPoint, (Int32)indexFrameHeader.MediaSize);

				if (this.IsVideoFrameRateLimitActive)
					this.videoFrameRateLimiter.Exclude(indexFrameHeader.Time, indexFrameHeader.IsSyncPoint);
			}

			return shouldUseVideoFrame;
		}

		#endregion // Methods
	}
}
