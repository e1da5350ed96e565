/*
 * Exception for a device that cannot be contacted, with a fixed message.
 */
using System;

namespace AcsCtt.Core.DeviceTester
{
    [Serializable]
    public class DeviceUnreachableException : Exception
    {
        public DeviceUnreachableException() : base("Unable to contact device.")
        {
        }
    }
}
