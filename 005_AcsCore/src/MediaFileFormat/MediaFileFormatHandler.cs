/*
 * Serializes media frames to a versioned binary layout and parses them back for versions 0 to 3.
 * WriteMediaFrame produces the layout that ReadVersion3 parses. That layout holds the major
 * format, the sync flag, the start time as DateTime binary, a checksum and the length-prefixed
 * payload, and the method returns its byte count so callers can track file offsets. Reading
 * dispatches on a version number the caller took from the file header. Each version reader caps
 * the length, detects short reads and wraps I/O failures in MediaException, and versions 0 to 2
 * can also strip an AAC AU header from audio payloads.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;

namespace AcsCore.MediaFileFormat
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "It's okay.")]
    public static class MediaFileFormatHandler
    {
        /// <summary>
        /// MediaFormatWriter writes this as the first four bytes of a file; it must match the
        /// layout WriteMediaFrame produces, which is the one ReadVersion3 parses.
        /// </summary>
        public static readonly uint CurrentVersion = 3;

        public static readonly string DefaultFileNameSuffix = ".acsm";
        /// <summary>
        /// Bytes removed from the front of AAC audio payloads read from versions 0 to 2.
        /// </summary>
        private const int AacHbrAuHeaderLength = 4;
        /// <summary>
        /// 100 * 1024 * 1024 = 104,857,600 bytes; checked on writes and on lengths read from every
        /// version before ReadBytes, so a corrupt length field cannot request a huge buffer.
        /// </summary>
        private static readonly int MaxAllowedFrameSize = (100*1024)*1024;

        public static int WriteMediaFrame(MediaFrame frame, BinaryWriter writer)
        {
            Parameter.RequiresNotNull(frame, "frame");
            Parameter.RequiresNotNull(writer, "writer");
            // Checked before anything is written, so an oversize frame leaves the writer's output
            // untouched.
            ThrowIfWriteMoreThanAllowedFrameSize(frame);

            try
            {
                // Field order must stay in step with ReadVersion3: UInt32 format, bool sync flag,
                // Int64 start time, UInt32 checksum, Int32 length, then the payload.
                writer.Write((UInt32) frame.MajorFormat);
                writer.Write(frame.IsSyncPoint);
                writer.Write(frame.StartTime.ToBinary());

                // Computed from the whole frame; readers verify it from payload and start time and
                // record the result on the frame instead of throwing.
                UInt32 checksum = SimpleChecksumDigitalSignature.CalculateDigitalSignature(frame);
                writer.Write(checksum);

                writer.Write(frame.GetData().Length);
                writer.Write(frame.GetData());
            }
            catch (IOException e)
            {
                // Only IOException is wrapped; other exceptions from the writer pass through
                // unchanged.
                throw new MediaException("Could not write media frame to file format.", e);
            }
            // Header size is 4 + 1 + 8 + 4 + 4 = 21 bytes, so a 100-byte payload returns 121;
            // MediaFormatWriter adds this to its tracked offset.
            return 21 + frame.GetData().Length;
        }

        /// <summary>
        /// Reads without AAC AU header stripping.
        /// </summary>
        public static MediaFrame ReadMediaFrame(BinaryReader reader, UInt32 version)
        {
            return ReadMediaFrame(reader, version, false);
        }

        public static MediaFrame ReadMediaFrame(BinaryReader reader, UInt32 version, bool isAudioFormatAac)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Frames carry no version of their own; the caller supplies the one from the file
            // header.
            switch (version)
            {
                case 0:
                    return ReadVersion0(reader, isAudioFormatAac);
                case 1:
                    return ReadVersion1(reader, isAudioFormatAac);
                case 2:
                    return ReadVersion2(reader, isAudioFormatAac);
                case 3:
                    // Version 3 ignores isAudioFormatAac and never strips the AU header.
                    return ReadVersion3(reader);
                default:
                    throw new UnsupportedVersionException(string.Format(CultureInfo.InvariantCulture, "Reading from media file version {0} is not supported.", version));
            }
        }

        private static MediaFrame ReadVersion0(BinaryReader reader, bool isAudioFormatAac)
        {
            try
            {
                // Version 0 layout: UInt32 format, an extra UInt32 that is read and discarded,
                // bool, Int64 time, Int32 length, payload; no checksum.
                UInt32 majorFormat = reader.ReadUInt32();

                reader.ReadUInt32();

                bool isSyncPoint = reader.ReadBoolean();
                var startTime = DateTime.FromBinary(reader.ReadInt64());
                int dataLength = reader.ReadInt32();
                // The length is signed here, so negatives are rejected as well as sizes above the
                // cap.
                if (dataLength < 0 || dataLength > MaxAllowedFrameSize)
                {
                    throw new MediaException("Found invalid data length: {0}", dataLength);
                }

                // ReadBytes returns fewer bytes at end of stream instead of throwing, hence the
                // length comparison below.
                byte[] data = reader.ReadBytes(dataLength);
                // No format check and no signature result for this version.
                var frame = new MediaFrame((MajorFormat) majorFormat, isSyncPoint, false, startTime, data);

                if (frame.GetData().Length < dataLength)
                {
                    throw new MediaException("Requested reading {0} bytes. Result was {1} bytes.", dataLength, frame.GetData().Length);
                }
                return RemoveAacAuHeaderIfNecessary(frame, isAudioFormatAac);
            }
            catch (IOException e)
            {
                throw new MediaException("Could not read media frame from file format.", e);
            }
        }

        private static MediaFrame ReadVersion1(BinaryReader reader, bool isAudioFormatAac)
        {
            try
            {
                // Same as version 0 without the discarded UInt32 after the format.
                UInt32 majorFormat = reader.ReadUInt32();
                bool isSyncPoint = reader.ReadBoolean();
                var startTime = DateTime.FromBinary(reader.ReadInt64());
                int dataLength = reader.ReadInt32();
                if (dataLength < 0 || dataLength > MaxAllowedFrameSize)
                {
                    throw new MediaException("Found invalid data length: {0}", dataLength);
                }

                byte[] data = reader.ReadBytes(dataLength);
                var frame = new MediaFrame((MajorFormat) majorFormat, isSyncPoint, false, startTime, data);

                if (frame.GetData().Length < dataLength)
                {
                    throw new MediaException("Requested reading {0} bytes. Result was {1} bytes.", dataLength, frame.GetData().Length);
                }
                return RemoveAacAuHeaderIfNecessary(frame, isAudioFormatAac);
            }
            catch (IOException e)
            {
                throw new MediaException("Could not read media frame from file format.", e);
            }
        }

        private static MediaFrame ReadVersion2(BinaryReader reader, bool isAudioFormatAac)
        {
            UInt32 checksum;
            UInt32 dataLength;
            MediaFrame frame;
            try
            {
                // The cast accepts any UInt32, so CheckMajorFormat rejects unknown values before
                // the rest of the frame is read.
                MajorFormat majorFormat = (MajorFormat) reader.ReadUInt32();
                CheckMajorFormat(majorFormat);
                bool isSyncPoint = reader.ReadBoolean();
                DateTime startTime;
                // DateTime.FromBinary throws ArgumentException for out-of-range values; it becomes
                // a MediaException like the other read failures.
                try
                {
                    startTime = DateTime.FromBinary(reader.ReadInt64());
                }
                catch (ArgumentException e)
                {
                    throw new MediaException("Found invalid time stamp.", e);
                }

                checksum = reader.ReadUInt32();
                // Read as unsigned, so only the upper bound needs checking and the int cast below
                // cannot overflow.
                dataLength = reader.ReadUInt32();
                if (dataLength > MaxAllowedFrameSize)
                {
                    throw new MediaException("Found invalid data length: {0}", dataLength);
                }

                byte[] data = reader.ReadBytes((int) dataLength);
                // A checksum mismatch does not throw; the verification result travels with the
                // frame.
                DigitalSignatureResult dataValidity = SimpleChecksumDigitalSignature.VerifyDigitalSignature(data, startTime, checksum);
                frame = new MediaFrame(majorFormat, isSyncPoint, false, startTime, data, dataValidity);
            }
            catch (IOException e)
            {
                throw new MediaException("Could not read media frame from file format.", e);
            }

            // Runs outside the try, so a short read raises its own MediaException directly.
            ThrowIfIncorrectDataLength(frame, dataLength);
            // The checksum was verified on the payload with the AU header still in place.
            return RemoveAacAuHeaderIfNecessary(frame, isAudioFormatAac);
        }

        /// <summary>
        /// Same layout and checks as version 2, but payloads are returned as stored.
        /// </summary>
        private static MediaFrame ReadVersion3(BinaryReader reader)
        {
            UInt32 checksum;
            UInt32 dataLength;
            MediaFrame frame;
            try
            {
                MajorFormat majorFormat = (MajorFormat) reader.ReadUInt32();
                CheckMajorFormat(majorFormat);
                bool isSyncPoint = reader.ReadBoolean();
                DateTime startTime;
                try
                {
                    startTime = DateTime.FromBinary(reader.ReadInt64());
                }
                catch (ArgumentException e)
                {
                    throw new MediaException("Found invalid time stamp.", e);
                }

                checksum = reader.ReadUInt32();
                dataLength = reader.ReadUInt32();
                if (dataLength > MaxAllowedFrameSize)
                {
                    throw new MediaException("Found invalid data length: {0}", dataLength);
                }

                byte[] data = reader.ReadBytes((int) dataLength);
                DigitalSignatureResult dataValidity = SimpleChecksumDigitalSignature.VerifyDigitalSignature(data, startTime, checksum);
                frame = new MediaFrame(majorFormat, isSyncPoint, false, startTime, data, dataValidity);
            }
            catch (IOException e)
            {
                throw new MediaException("Could not read media frame from file format.", e);
            }

            ThrowIfIncorrectDataLength(frame, dataLength);
            return frame;
        }

        private static void CheckMajorFormat(MajorFormat majorFormat)
        {
            // Any value outside these seven names, such as an unassigned UInt32 from a corrupt
            // file, aborts the read.
            if (majorFormat != MajorFormat.MediaType &&
                majorFormat != MajorFormat.Configuration &&
                majorFormat != MajorFormat.Metadata &&
                majorFormat != MajorFormat.Audio &&
                majorFormat != MajorFormat.Video &&
                majorFormat != MajorFormat.Unknown &&
                majorFormat != MajorFormat.Scte35)
            {
                throw new MediaException("Invalid MajorFormat found: {0}", majorFormat);
            }
        }

        private static void ThrowIfIncorrectDataLength(MediaFrame frame, UInt32 dataLength)
        {
            // Only shortfalls are checked; ReadBytes never returns more than requested.
            if (frame.GetData().Length < dataLength)
            {
                throw new MediaException("Requested reading {0} bytes frame data. Result was {1} bytes.", dataLength, frame.GetData().Length);
            }
        }

        private static void ThrowIfWriteMoreThanAllowedFrameSize(MediaFrame frame)
        {
            if (frame.GetData().Length > MaxAllowedFrameSize)
            {
                throw new MediaException("Tried to write frame of size {0}. Maximum allowed size is {1}", frame.GetData().Length, MaxAllowedFrameSize);
            }
        }

        /// <summary>
        /// Removes the 4 byte AU header of AAC HBR format audio data.
        /// If the frame is not audio AAC HBR, the original frame is returned.
        /// </summary>
        /// <param name="frame">MediaFrame potentially containing AAC HBR data.</param>
        /// <param name="isAudioFormatAac">True when audio format is AAC, else false.</param>
        /// <returns>The frame with AU header removed, if possible, else the original frame.</returns>
        private static MediaFrame RemoveAacAuHeaderIfNecessary(MediaFrame frame, bool isAudioFormatAac)
        {
            // Audio frames of version 2 and older carry a four-byte AU header in front of the AAC
            // payload; it is stripped here. A payload shorter than the header is returned as is.
            if (frame.MajorFormat == MajorFormat.Audio && isAudioFormatAac && frame.GetData().Length >= AacHbrAuHeaderLength)
            {
                byte[] originalData = frame.GetData();
                // Example: a 100-byte payload becomes 96 bytes copied from offset 4.
                byte[] newData = new byte[originalData.Length - AacHbrAuHeaderLength];
                Array.Copy(originalData, AacHbrAuHeaderLength, newData, 0, newData.Length);
                // All other fields, including the signature validity, carry over into a new frame.
                return new MediaFrame(frame.MajorFormat, frame.IsSyncPoint, frame.PreRoll, frame.StartTime, newData, frame.DigitalSignatureValidity);
            }
            return frame;
        }
    }
}
