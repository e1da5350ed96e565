/*
 * Exception type carrying a message and the underlying exception that caused it.
 */
using System;

namespace AcsCtt.Core.Output
{
    [Serializable]
    public class OutputException : Exception
    {
        public OutputException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
