using System;
using System.Threading.Tasks;

namespace Telvonex.Net
{
    /// <summary>
    /// Task helpers in the form of the older task library.
    /// </summary>
    internal static class TaskEx
    {
        public static Task<TResult> Run<TResult>(Func<TResult> function)
        {
            return Task.Run(function);
        }

        public static Task Delay(TimeSpan delay)
        {
            return Task.Delay(delay);
        }
    }
}
