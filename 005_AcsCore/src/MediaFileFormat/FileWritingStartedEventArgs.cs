/*
 * Immutable event data describing the start of a file. It records which writer began, when,
 * whether the file continues an earlier one, and the video and audio stream settings. The
 * constructor sets every value once, and read-only properties expose them.
 */
namespace AcsCore.MediaFileFormat
{
    using System;

    using Telvonex.MediaStreaming;

    public class FileWritingStartedEventArgs : EventArgs
    {
        private readonly FileWriterId fileWriterId;

        private readonly DateTime startTime;

        private readonly bool isContinued;

        private readonly VideoEncoding videoEncoding;

        private readonly int videoWidth;

        private readonly int videoHeight;

        private readonly AudioEncoding audioEncoding;

        private readonly VideoTransformationMatrix transformationMatrix;

        /// <summary>
        /// No argument is validated, so zero sizes or default encodings are stored exactly as
        /// given.
        /// </summary>
        public FileWritingStartedEventArgs(
            FileWriterId fileWriterId, DateTime startTime, bool isContinued, VideoEncoding videoEncoding, int videoWidth, int videoHeight, AudioEncoding audioEncoding, VideoTransformationMatrix transformationMatrix)
        {
            this.fileWriterId = fileWriterId;
            this.startTime = startTime;
            this.isContinued = isContinued;
            this.videoEncoding = videoEncoding;
            this.videoWidth = videoWidth;
            this.videoHeight = videoHeight;
            this.audioEncoding = audioEncoding;
            this.transformationMatrix = transformationMatrix;
        }

        public FileWriterId FileWriterId
        {
            get { return this.fileWriterId; }
        }

        public DateTime StartTime
        {
            get { return this.startTime; }
        }

        public bool IsContinued
        {
            get { return this.isContinued; }
        }

        public VideoEncoding VideoEncoding
        {
            get { return this.videoEncoding; }
        }

        public int VideoWidth
        {
            get { return this.videoWidth; }
        }

        public int VideoHeight
        {
            get { return this.videoHeight; }
        }

        public AudioEncoding AudioEncoding
        {
            get { return this.audioEncoding; }
        }

        public VideoTransformationMatrix TransformationMatrix
        {
            get { return this.transformationMatrix; }
        }
    }
}
