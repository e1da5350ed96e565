/*
 * Exception for a device without audio support. Both constructors pass the same fixed message, and
 * the second also keeps the inner exception.
 */
using System;

namespace Telvonex.Onvif.Media
{
    public class AudioNotSupportedException : OnvifResponseException
    {
        private const string ErrorMessage = "The device does not support audio.";

        public AudioNotSupportedException()
            : base(ErrorMessage)
        {
        }

        public AudioNotSupportedException(Exception inner)
            : base(inner, ErrorMessage)
        {
        }
    }
}
