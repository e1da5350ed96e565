using System.Collections;
using System.Globalization;
using System.Linq;

namespace CA.Core.Text
{
    /// <summary>
    /// Text for log lines and messages, written with the invariant culture.
    /// </summary>
    public static class Format
    {
        public static string Text(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// The items separated by ", ", e.g. "http://a/, http://b/".
        /// </summary>
        public static string List(IEnumerable items)
        {
            return string.Join(", ", items.Cast<object>());
        }
    }
}
