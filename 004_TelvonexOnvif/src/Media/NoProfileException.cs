/*
 * Exception for a profile that is absent on the device, carrying either a fixed message or one
 * that names the profile.
 */
using System;
using System.Globalization;

namespace Telvonex.Onvif.Media
{
    public class NoProfileException : OnvifResponseException
    {
        private const string ErrorMessage = "The specified profile is missing.";

        public NoProfileException()
            : base(ErrorMessage)
        {
        }

        public NoProfileException(Exception inner)
            : base(inner, ErrorMessage)
        {
        }

        /// <summary>
        /// The id is formatted through ProfileId.ToString, so token P gives Profile "ONVIF profile:
        /// P" is missing.
        /// </summary>
        public NoProfileException(Exception inner, ProfileId profileId)
            : base(inner, string.Format(CultureInfo.InvariantCulture, "Profile \"{0}\" is missing.", profileId))
        {
        }
    }
}
