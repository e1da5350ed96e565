namespace Telvonex.Vapix
{
    using System;

    /// <summary>
    /// A VAPIX request that failed: no connection, an HTTP error or an answer that could not be read.
    /// </summary>
    public class VapixException : Exception
    {
        public VapixException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The device refused the credentials.
    /// </summary>
    public class InvalidCredentialsException : VapixException
    {
        public InvalidCredentialsException(string message, string serialNumber = null, Exception innerException = null)
            : base(message, innerException)
        {
            SerialNumber = serialNumber;
        }

        /// <summary>Null when the device did not tell it.</summary>
        public string SerialNumber { get; private set; }
    }

    /// <summary>
    /// Digest login was required and the device offers none.
    /// </summary>
    public class DigestNotSupportedException : VapixException
    {
        public DigestNotSupportedException(string message, string serialNumber = null, Exception innerException = null)
            : base(message, innerException)
        {
            SerialNumber = serialNumber;
        }

        /// <summary>Null when the device did not tell it.</summary>
        public string SerialNumber { get; private set; }
    }
}
