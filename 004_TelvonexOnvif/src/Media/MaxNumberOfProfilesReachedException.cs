/*
 * Exception for a device that refuses more profiles because its limit is reached. Both
 * constructors share one fixed message, and the second wraps an inner exception.
 */
using System;

namespace Telvonex.Onvif.Media
{
    public class MaxNumberOfProfilesReachedException : OnvifResponseException
    {
        private const string ErrorMessage = "The maximum number of profiles has been reached on the device.";

        public MaxNumberOfProfilesReachedException()
            : base(ErrorMessage)
        {
        }

        public MaxNumberOfProfilesReachedException(Exception inner)
            : base(inner, ErrorMessage)
        {
        }
    }
}
