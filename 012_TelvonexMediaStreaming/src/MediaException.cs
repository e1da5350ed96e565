/*
 * Exception for streaming, reading or writing failures that can carry which kind of media caused
 * it. Constructors without an ErrorMediaType leave it None.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// The kind of media an error is about.
    /// </summary>
    public enum ErrorMediaType
    {
        None = 0,
        Video = 1,
        Audio = 2,
        ConfigurationChange = 3,
    }

    /// <summary>
    /// An error while streaming, reading or writing media.
    /// </summary>
    [Serializable]
    public class MediaException : Exception
    {
        public MediaException()
        {
        }

        public MediaException(string message)
            : base(message)
        {
        }

        public MediaException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Formats with the invariant culture. A call with a string and an ErrorMediaType, or with
        /// a string and an Exception, binds to the more specific constructor rather than this one.
        /// </summary>
        public MediaException(string format, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args))
        {
        }

        public MediaException(string message, ErrorMediaType errorMediaType)
            : base(message)
        {
            ErrorMediaType = errorMediaType;
        }

        public MediaException(string message, ErrorMediaType errorMediaType, Exception inner)
            : base(message, inner)
        {
            ErrorMediaType = errorMediaType;
        }

        protected MediaException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Read-only, and set only by the two constructors that take it.
        /// </summary>
        public ErrorMediaType ErrorMediaType { get; }
    }
}
