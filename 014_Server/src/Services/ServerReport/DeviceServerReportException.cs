using System;
using Server.Common;

namespace Server.Services.ServerReport
{
    /// <summary>
    /// The device report could not be generated; the inner exception holds the device's error.
    /// </summary>
    [Serializable]
    public class DeviceServerReportException : ServerException
    {
        public DeviceServerReportException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
