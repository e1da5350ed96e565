using System;
using Telvonex.MediaStreaming;

namespace AcsCore.MediaFileFormat.Metadata
{
    /// <summary>
    /// Metadata file writing started event arguments.
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class MetadataFileWritingStartedEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the writer id that the provider reports when file writing starts, so subscribers
        /// can tell which file began.
        /// </summary>
        public MetadataFileWritingStartedEventArgs(FileWriterId fileWriterId)
        {
            this.FileWriterId = fileWriterId;
        }

        /// <summary>
        /// Gets the file writer id.
        /// </summary>
        public FileWriterId FileWriterId { get; private set; }
    }
}
