/*
 * Event data with one timestamp, which FileFormatWriter fills with a frame's start time when
 * writing starts or stops.
 */
namespace AcsCore.MediaFileFormat
{
    using System;

    public class FileWritingEventArgs : EventArgs
    {
        private readonly DateTime timestamp;

        public FileWritingEventArgs(DateTime timestamp)
        {
            this.timestamp = timestamp;
        }

        public DateTime Timestamp
        {
            get { return this.timestamp; }
        }
    }
}
