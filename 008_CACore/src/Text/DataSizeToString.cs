using System.Globalization;

namespace CA.Core.Text
{
    /// <summary>
    /// Writes a number of bytes in the largest unit that keeps it at or above one.
    /// </summary>
    public static class DataSizeToString
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

        public static string GetByteSizeText(long bytes)
        {
            double size = bytes;
            var unit = 0;
            while (System.Math.Abs(size) >= 1024 && unit < Units.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            return unit == 0
                ? string.Format(CultureInfo.InvariantCulture, "{0} {1}", bytes, Units[0])
                : string.Format(CultureInfo.InvariantCulture, "{0:0.##} {1}", size, Units[unit]);
        }
    }
}
