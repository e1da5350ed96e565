using System;

namespace Server.Common
{
    /// <summary>
    /// An error of a server service, telling what the service failed to do; the device's own error,
    /// if any, is the inner exception.
    /// </summary>
    [Serializable]
    public class ServerException : Exception
    {
        public ServerException(string message)
            : base(message)
        {
        }

        public ServerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
