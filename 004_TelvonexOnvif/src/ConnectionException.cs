using System;

namespace Telvonex.Onvif
{
    /// <summary>
    /// The device could not be reached or gave no usable answer.
    /// </summary>
    public class ConnectionException : OnvifException
    {
        public ConnectionException(Exception innerException, string format, params object[] args)
            : base(innerException, format, args)
        {
        }
    }
}
