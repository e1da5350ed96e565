using System;

namespace Telvonex.Net
{
    /// <summary>
    /// The clock, so that what depends on time can be given another.
    /// </summary>
    public interface ITimeSource
    {
        DateTime GetUtcTime();
    }
}
