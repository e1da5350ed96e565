/*
 * Exception signalling that a device is not Profile S compliant, with a fixed message.
 */
using System;

namespace AcsCtt.Core.DeviceTester
{
    [Serializable]
    public class NotProfileSCompliantException : Exception
    {
        public NotProfileSCompliantException() : base("Not profile S compliant.")
        {
        }
    }
}
