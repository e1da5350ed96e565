/*
 * Exception for file path problems, with no message or with one the caller supplies.
 */
using System;

namespace AcsCtt.Core.DeviceTester
{
    [Serializable]
    public class FilePathException : Exception
    {
        public FilePathException()
        {
        }

        public FilePathException(string message) : base(message)
        {
        }
        
    }
}
