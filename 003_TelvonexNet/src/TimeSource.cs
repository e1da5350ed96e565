/*
 * Implements ITimeSource with the system clock's current UTC time.
 */
using System;

namespace Telvonex.Net
{
    internal class TimeSource : ITimeSource
    {
        public DateTime GetUtcTime()
        {
            return DateTime.UtcNow;
        }
    }
}
