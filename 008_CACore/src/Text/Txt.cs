using System;
using System.Globalization;

namespace CA.Core.Text
{
    /// <summary>
    /// Text helpers.
    /// </summary>
    public static class Txt
    {
        /// <summary>
        /// Formats an interpolated string with the invariant culture.
        /// </summary>
        public static string I(FormattableString text)
        {
            return text.ToString(CultureInfo.InvariantCulture);
        }
    }
}
