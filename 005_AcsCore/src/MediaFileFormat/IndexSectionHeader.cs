/*
 * Holds one index section header and converts it to and from its binary form: two tick counts, a
 * dirty flag and two file offsets. Write and the version 0/1 reader must use the same field order,
 * and Size must match the bytes they produce.
 */
namespace AcsCore.MediaFileFormat
{
	using System;
	using System.IO;

	using Telvonex.Core.Contracts;
	using Telvonex.MediaStreaming;

	public class IndexSectionHeader
	{
		private DateTime startTime;

		private DateTime stopTime;

		private bool isDirty;

		private Int64 frameHeadersOffset;

		private Int64 nextSectionOffset;

		/// <summary>
		/// Each tick count and offset takes 8 bytes and the bool takes 1: 8 + 8 + 1 + 8 + 8 = 33.
		/// </summary>
		public static Int64 Size => 33;

		public DateTime StartTime
		{
			get { return this.startTime; }
			set { this.startTime = value; }
		}

		public DateTime StopTime
		{
			get { return this.stopTime; }
			set { this.stopTime = value; }
		}

		public bool IsDirty
		{
			get { return this.isDirty; }
			set { this.isDirty = value; }
		}

		public Int64 FrameHeadersOffset
		{
			get { return this.frameHeadersOffset; }
			set { this.frameHeadersOffset = value; }
		}

		public Int64 NextSectionOffset
		{
			get { return this.nextSectionOffset; }
			set { this.nextSectionOffset = value; }
		}

		public void Write(BinaryWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			// I/O failures come out as MediaException, with the original exception as the inner
			// exception.
			try
			{
				// Always write the latest version
				writer.Write(this.startTime.Ticks);
				writer.Write(this.stopTime.Ticks);
				writer.Write(this.isDirty);
				writer.Write(this.frameHeadersOffset);
				writer.Write(this.nextSectionOffset);
			}
			catch (IOException exception)
			{
				throw new MediaException("Could not write index section header.", exception);
			}
		}

		public void Read(BinaryReader reader, UInt32 version)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			// Checks how to parse data
			switch (version)
			{
				// Versions 0 and 1 share this layout; any other version throws before anything is
				// read from the stream.
				case 0:
				case 1:
					this.ReadVersion0And1(reader);
					break;

				default:
					throw IndexFileFormatHandler.CreateUnsupportedVersionException(version);
			}
		}

		private void ReadVersion0And1(BinaryReader reader)
		{
			try
			{
				// A DateTime built from ticks has Kind Unspecified. A stream that ends early
				// raises EndOfStreamException, an IOException, which is rethrown as
				// MediaException; fields read before the failure keep their new values.
				this.startTime = new DateTime(reader.ReadInt64());
				this.stopTime = new DateTime(reader.ReadInt64());
				this.isDirty = reader.ReadBoolean();
				this.frameHeadersOffset = reader.ReadInt64();
				this.nextSectionOffset = reader.ReadInt64();
			}
			catch (IOException exception)
			{
				throw new MediaException("Could not read index section header.", exception);
			}
		}
	}
}
