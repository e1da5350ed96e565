/*
 * Raised by the interface locator when a device does not answer or no local interface matches; it
 * can wrap the socket error.
 */
namespace Telvonex.Net.NetworkInterfaceLocator
{
    using System;

    public class DeviceUnreachableException : Exception
    {
        public DeviceUnreachableException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
