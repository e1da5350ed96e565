using System;
using System.Globalization;

namespace Telvonex.Core.Contracts
{
    /// <summary>
    /// Checks of the program's own state; a failure is a fault of the program, not of its caller.
    /// </summary>
    public static class Asserter
    {
        public static void Requires(bool condition, string message = null)
        {
            if (!condition)
            {
                throw new InvalidOperationException(message ?? "Assertion failed.");
            }
        }

        public static void Fail(string format, params object[] args)
        {
            throw FailException(format, args);
        }

        public static Exception FailException()
        {
            return new InvalidOperationException("Assertion failed.");
        }

        public static Exception FailException(string format, params object[] args)
        {
            return new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, format, args));
        }
    }
}
