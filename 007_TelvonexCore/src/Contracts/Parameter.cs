/*
 * Argument guards: a failed check throws ArgumentException or ArgumentNullException, whereas a
 * failed Asserter check throws InvalidOperationException.
 */
using System;

namespace Telvonex.Core.Contracts
{
    /// <summary>
    /// Checks of the arguments a method is called with.
    /// </summary>
    public static class Parameter
    {
        public static void Requires(bool condition, string message = null)
        {
            if (!condition)
            {
                // Without a message the text falls back to "Precondition failed." and no parameter
                // name is set.
                throw new ArgumentException(message ?? "Precondition failed.");
            }
        }

        public static void RequiresNotNull(object value, string parameterName = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }
        }

        public static void RequiresNotNullOrWhiteSpace(string value, string parameterName = null)
        {
            // Rejects null, empty and white-space text alike; e.g. "  " fails just as null does.
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("Value must not be null or white space.", parameterName);
            }
        }
    }
}
