/*
 * Immutable event data for a file whose writing stopped. It holds the writer's id, the stop time
 * and the number of video frames, each stored by the constructor without checks.
 */
namespace AcsCore.MediaFileFormat
{
    using System;

    public class FileWritingStoppedEventArgs : EventArgs
    {
        private readonly FileWriterId fileWriterId;

        private readonly DateTime stopTime;

        private readonly int numberVideoFrames;

        public FileWritingStoppedEventArgs(FileWriterId fileWriterId, DateTime stopTime, int numberVideoFrames)
        {
            this.fileWriterId = fileWriterId;
            this.stopTime = stopTime;
            this.numberVideoFrames = numberVideoFrames;
        }

        public FileWriterId FileWriterId
        {
            get { return this.fileWriterId; }
        }

        public DateTime StopTime
        {
            get
            {
                return this.stopTime;
            }
        }

        public int NumberVideoFrames
        {
            get { return this.numberVideoFrames; }
        }
    }
}
