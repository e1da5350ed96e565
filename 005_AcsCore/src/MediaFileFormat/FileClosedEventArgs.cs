/*
 * Event data carrying only the FileWriterId of the writer whose file was closed, so handlers can
 * tell writers apart.
 */
namespace AcsCore.MediaFileFormat
{
    using System;

    public class FileClosedEventArgs : EventArgs
    {
        private readonly FileWriterId fileWriterId;

        public FileClosedEventArgs(FileWriterId fileWriterId)
        {
            this.fileWriterId = fileWriterId;
        }

        public FileWriterId FileWriterId
        {
            get { return this.fileWriterId; }
        }
    }
}
