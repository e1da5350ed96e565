using System;
using System.Collections.Generic;
using System.Linq;

namespace Telvonex.Onvif.Media.Private
{
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Converts each item; a list the device left out (null) converts to an empty one.
        /// </summary>
        public static IEnumerable<TResult> Convert<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> converter)
        {
            return source == null ? Enumerable.Empty<TResult>() : source.Select(converter).ToList();
        }
    }
}
