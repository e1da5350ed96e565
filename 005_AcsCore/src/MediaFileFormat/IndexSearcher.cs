/*
 * Answers position queries in an index by reading section and frame headers on demand through the
 * format reader. Sections form a forward chain that starts at FirstSectionHeaderOffset, continues
 * through NextSectionOffset and ends at NoMoreSectionOffset. Frames inside a section are chained
 * by next and previous offsets, and the section ends at the frame whose time equals the section
 * stop time. A dirty section has no stop time in the time range checks, in GetSyncPointFrame's
 * stop test and in GetAllFrameHeaders. Apart from the reader no state is kept, so every query
 * walks from a section or frame that the caller supplies.
 */
namespace AcsCore.MediaFileFormat
{
	using System;
	using System.Globalization;
	using System.Collections.Generic;
	using System.Linq;

	using Telvonex.Core.Contracts;
	using Telvonex.Core.Logging;
	using Telvonex.MediaStreaming;

	public class IndexSearcher
	{
		#region Fields

		private readonly IIndexFormatReader indexFormatReader;

		private readonly ILog log = Log.Create();

		#endregion // Fields

		#region Constructors

		public IndexSearcher(IIndexFormatReader indexFormatReader)
		{
			this.log.Debug("Constructing");

			this.indexFormatReader = indexFormatReader;
		}

		#endregion // Constructors

		#region Methods

		public IndexSectionHeader GetFirstSectionHeader()
		{
			this.log.Debug("Get first section header");

			Int64 sectionOffset = this.indexFormatReader.FirstSectionHeaderOffset;

			if (sectionOffset == IndexFileFormatHandler.NoMoreSectionOffset)
			{
				return null;
			}

			return this.indexFormatReader.GetSectionHeader(sectionOffset);
		}

		/// <summary>
		/// Walks the whole chain and reads each section header once. Returns null for an index with
		/// no sections.
		/// </summary>
		public IndexSectionHeader GetLastSectionHeader()
		{
			this.log.Debug("Get last section header");

			Int64 sectionOffset = this.indexFormatReader.FirstSectionHeaderOffset;
			IndexSectionHeader lastSectionHeader = null;

			while (sectionOffset != IndexFileFormatHandler.NoMoreSectionOffset)
			{
				lastSectionHeader = this.indexFormatReader.GetSectionHeader(sectionOffset);
				sectionOffset = lastSectionHeader.NextSectionOffset;
			}

			// Browsed to last section header
			return lastSectionHeader;
		}

		/// <summary>
		/// Returns the first section whose start is at or before time and whose stop is at or after
		/// time, or which is dirty. The search ends at the first section that starts after time,
		/// which relies on sections being chained in start time order. Example: with sections 10–20
		/// and 30–40 and time 25, the first section is passed over and the second starts later, so
		/// the result is null.
		/// </summary>
		public IndexSectionHeader GetSectionHeader(DateTime time)
		{
			this.log.Debug("Get section header for {0:yyyy-MM-dd HH:mm:ss.fffffff}", time);

			Int64 sectionOffset = this.indexFormatReader.FirstSectionHeaderOffset;

			while (sectionOffset != IndexFileFormatHandler.NoMoreSectionOffset)
			{
				IndexSectionHeader sectionHeader = this.indexFormatReader.GetSectionHeader(sectionOffset);

				if (sectionHeader.StartTime > time)
				{
					return null;
				}

				if (sectionHeader.StartTime <= time)
				{
					if (sectionHeader.StopTime >= time || sectionHeader.IsDirty)
					{
						return sectionHeader;
					}
				}

				sectionOffset = sectionHeader.NextSectionOffset;
			}

			return null;
		}

		/// <summary>Returns null when frame not found</summary>
		public IndexFrameHeader GetSyncPointFrame(
			IndexSectionHeader sectionHeader, MajorFormat majorFormat, DateTime time)
		{
			Parameter.RequiresNotNull(sectionHeader, "sectionHeader");

			this.log.Debug("GetSyncPointFrame");

			// A dirty section accepts any time from its start onward.
			if (time < sectionHeader.StartTime || (time > sectionHeader.StopTime && !sectionHeader.IsDirty))
			{
				string errorMessage = string.Format(
					CultureInfo.InvariantCulture,
					"time ({0}) must be within sectionHeader interval ({1} - {2})", time, sectionHeader.StartTime,
					sectionHeader.StopTime);
				throw new MediaException(errorMessage);
			}

			Int64 frameOffset = sectionHeader.FrameHeadersOffset;
			IndexFrameHeader syncPointFrame = null;

			// Keeps the latest matching sync point seen so far. Once a match exists, it is
			// returned at the first frame past time or at a frame exactly at time. At the last
			// frame of a clean section it returns whatever it has, which can be null. Example:
			// with sync points at 5 and 15 and time 10, the saved 5 is returned at 15. If the
			// first sync point is at 15, that frame is saved and returned at the next frame, so
			// the result may lie after time.
			while (true)
			{
				IndexFrameHeader currentFrameHeader = this.indexFormatReader.GetFrameHeader(frameOffset);

				// Return if current frame is past searched time
				if (syncPointFrame != null && currentFrameHeader.Time > time)
				{
					return syncPointFrame;
				}

				if (currentFrameHeader.MajorFormat == majorFormat && currentFrameHeader.IsSyncPoint == true)
				{
					// Save the found match.
					// Update the syncPointFrame (match might be not last preceding time matching sync point frame)
					syncPointFrame = currentFrameHeader;
				}

				// Stop browsing when reaching last frame of section.
				bool currentTimeExceedsSectionStop =
					(!sectionHeader.IsDirty && currentFrameHeader.Time == sectionHeader.StopTime);
				if ((syncPointFrame != null && currentFrameHeader.Time == time) || currentTimeExceedsSectionStop)
				{
					return syncPointFrame;
				}

				frameOffset = currentFrameHeader.NextFrameOffset;
			}
		}

		/// <summary>Returns null when frame not found</summary>
		public IndexFrameHeader GetNextSyncPointFrame(
			IndexSectionHeader sectionHeader, MajorFormat majorFormat, DateTime time)
		{
			Parameter.RequiresNotNull(sectionHeader, "sectionHeader");

			this.log.Debug("GetNextSyncPointFrame");

			if (time < sectionHeader.StartTime || (time > sectionHeader.StopTime && !sectionHeader.IsDirty))
			{
				string message = string.Format(
					CultureInfo.InvariantCulture,
					"time ({0}) must be within sectionHeader interval ({1} - {2})", time, sectionHeader.StartTime,
					sectionHeader.StopTime);
				// Unlike GetSyncPointFrame, an out-of-range time raises
				// ArgumentOutOfRangeException here.
				throw new ArgumentOutOfRangeException("time", time, message);
			}

			// Frame headers are read lazily, so reading stops at the first frame after time that
			// is a sync point of the given format. The result is null when the section's last
			// frame passes without one.
			return GetAllFrameHeaders(sectionHeader)
				.FirstOrDefault(frameHeader => (frameHeader.Time > time)
					&& (frameHeader.MajorFormat == majorFormat)
					&& (frameHeader.IsSyncPoint == true));
		}

		public IndexFrameHeader GetNextFrame(IndexSectionHeader sectionHeader, IndexFrameHeader frameHeader)
		{
			Parameter.RequiresNotNull(sectionHeader, "sectionHeader");
			Parameter.RequiresNotNull(frameHeader, "frameHeader");

			// The frame at the section stop time is the last one, so its next offset is not
			// followed.
			if (frameHeader.Time == sectionHeader.StopTime)
			{
				return null;
			}

			return this.indexFormatReader.GetFrameHeader(frameHeader.NextFrameOffset);
		}

		public IndexFrameHeader GetPreviousFrame(IndexSectionHeader sectionHeader, IndexFrameHeader frameHeader)
		{
			Parameter.RequiresNotNull(sectionHeader, "sectionHeader");
			Parameter.RequiresNotNull(frameHeader, "frameHeader");

			// The frame at the section start time is the first one, so its previous offset is not
			// followed.
			if (frameHeader.Time == sectionHeader.StartTime)
			{
				return null;
			}

			return this.indexFormatReader.GetFrameHeader(frameHeader.PreviousFrameOffset);
		}

		public IndexFrameHeader GetNextFrame(
			IndexSectionHeader sectionHeader, IndexFrameHeader frameHeader, MajorFormat majorFormat)
		{
			Parameter.RequiresNotNull(sectionHeader, "sectionHeader");
			Parameter.RequiresNotNull(frameHeader, "frameHeader");

			// Check if the previous frame was the last frame in the section
			IndexFrameHeader currentHeader = frameHeader;

			// The stop check applies to the frame being left, so a matching frame at the stop time
			// itself is still returned; frames of other formats are skipped.
			do
			{
				if (currentHeader.Time == sectionHeader.StopTime)
				{
					return null;
				}

				// Browse to next frame
				currentHeader = this.indexFormatReader.GetFrameHeader(currentHeader.NextFrameOffset);
			}
			while (currentHeader.MajorFormat != majorFormat);

			return currentHeader;
		}

		/// <summary>
		/// Walks forward from the section's first frame until a frame's time reaches the stop time.
		/// The dirty flag is not consulted.
		/// </summary>
		public IndexFrameHeader GetLastFrame(IndexSectionHeader sectionHeader)
		{
			// Browse to last frame
			IndexFrameHeader frameHeader;
			Int64 frameHeaderOffset = sectionHeader.FrameHeadersOffset;

			do
			{
				frameHeader = this.indexFormatReader.GetFrameHeader(frameHeaderOffset);
				frameHeaderOffset = frameHeader.NextFrameOffset;
			}
			while (frameHeader.Time < sectionHeader.StopTime);

			// Browsed to end of section
			return frameHeader;
		}

		private IEnumerable<IndexFrameHeader> GetAllFrameHeaders(IndexSectionHeader sectionHeader)
		{
			var frameHeader = this.indexFormatReader.GetFrameHeader(sectionHeader.FrameHeadersOffset);
			yield return frameHeader;

			// For a dirty section this condition never becomes false, so the sequence ends only
			// when the consumer stops enumerating.
			while (frameHeader.Time < sectionHeader.StopTime || sectionHeader.IsDirty)
			{
				frameHeader = this.indexFormatReader.GetFrameHeader(frameHeader.NextFrameOffset);
				yield return frameHeader;
			}
		}

		#endregion // Methods
	}
}
