using System;
using Telvonex.MediaStreaming;

namespace AcsCore.MediaFileFormat
{
    /// <summary>
    /// Provides an interface for writing a media format.
    /// </summary>
    public interface IMultipleFileWriter : IFlushableMediaFrameWriteFilter
    {
        /// <summary>
        /// Occurs when a new file has been created. The index file and the media file is open at this point.
        /// </summary>
        event EventHandler<FileWritingStartedEventArgs> FileWritingStarted;

        /// <summary>
        /// Occurs when the writing has stopped and the files are closed.
        /// </summary>
        event EventHandler<FileWritingStoppedEventArgs> FileWritingStopped;

        /// <summary>
        /// Occurs when the index and media file has been closed for the current file.
        /// </summary>
        event EventHandler<FileClosedEventArgs> FileClosed;

        /// <summary>
        /// Occurs when a new frame is about to be written to the media file.
        /// </summary>
        event EventHandler<FrameWritingBeginEventArgs> FrameWritingBegin;

        /// <summary>
        /// Occurs when a frame has been successfully written.
        /// </summary>
        event EventHandler<EventArgs> FrameWritingEnd;
    }
}
