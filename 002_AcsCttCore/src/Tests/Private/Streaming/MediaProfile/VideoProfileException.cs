using System;

namespace AcsCtt.Core.Tests.Private.Streaming.MediaProfile
{
    /// <summary>
    /// The exception that is thrown for video profile errors.
    /// </summary>
    [Serializable]
    public class VideoProfileException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the VideoProfileException class with a specified error message.
        /// </summary>
        /// <param name="message"> The error message. </param>
        public VideoProfileException(string message)
            : base(message)
        {
        }
    }
}
