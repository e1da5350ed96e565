/*
 * Holds a media stream and its matching index stream together as two read-only references set once
 * at construction.
 */
using System.IO;

namespace AcsCore.MediaFileFormat
{
	public class RecordingStreamPair
	{
		private readonly Stream mediaStream;
		private readonly Stream indexStream;

		public RecordingStreamPair(Stream mediaStream, Stream indexStream)
		{
			this.mediaStream = mediaStream;
			this.indexStream = indexStream;
		}

		public Stream MediaStream
		{
			get { return mediaStream; }
		}

		public Stream IndexStream
		{
			get { return indexStream; }
		}
	}
}
