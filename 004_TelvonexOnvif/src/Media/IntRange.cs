namespace Telvonex.Onvif.Media
{
    /// <summary>
    /// An inclusive range of whole numbers a device offers for a setting.
    /// </summary>
    public class IntRange
    {
        public IntRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public int Min { get; }

        public int Max { get; }
    }
}
