/*
 * Base exception for failed device calls; the format-and-arguments constructor builds its message
 * through Format.
 */
using System;
using System.Globalization;

namespace Telvonex.Onvif
{
    /// <summary>
    /// A call to a device failed; the more specific kinds derive from it.
    /// </summary>
    public class OnvifException : Exception
    {
        public OnvifException(string message)
            : base(message)
        {
        }

        public OnvifException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public OnvifException(Exception innerException, string format, params object[] args)
            : base(Format(format, args), innerException)
        {
        }

        internal static string Format(string format, object[] args)
        {
            // Without arguments the format comes back as is, so a plain message holding braces,
            // e.g. "Bad {x}", is not passed to string.Format, which would throw; with arguments,
            // numbers are written in the invariant culture.
            return args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
