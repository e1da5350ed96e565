namespace AcsCore.MediaFileFormat
{
    using System;

    /// <summary>
    /// Event arguments describing the beginning of a frame write
    /// operation.
    /// </summary>
    public class FrameWritingBeginEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the size of the frame size.
        /// </summary>
        private readonly int dataSize;

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameWritingBeginEventArgs"/> class.
        /// </summary>
        /// <param name="dataSize">
        /// Size of the frame.
        /// </param>
        public FrameWritingBeginEventArgs(int dataSize)
        {
            // The size is stored as given; no range check is made.
            this.dataSize = dataSize;
        }

        /// <summary>
        /// Gets the size of the frame that is being written.
        /// </summary>
        /// <value>
        /// The size of the frame.
        /// </value>
        public int DataSize
        {
            get
            {
                return this.dataSize;
            }
        }
    }
}
