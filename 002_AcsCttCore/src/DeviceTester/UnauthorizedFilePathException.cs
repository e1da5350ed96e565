/*
 * Exception for a file path that may not be used, with or without a custom message.
 */
using System;

namespace AcsCtt.Core.DeviceTester
{
    [Serializable]
    public class UnauthorizedFilePathException : Exception
    {
        public UnauthorizedFilePathException()
        {
        }

        public UnauthorizedFilePathException(string message) : base(message)
        {
        }
    }
}
