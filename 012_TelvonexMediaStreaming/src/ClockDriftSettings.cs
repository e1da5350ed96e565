using System;

namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// How frame times taken from a device's media clock are kept near the local clock. When
    /// the media time of a frame differs from the local time by more than Tolerance, the
    /// difference is corrected by CorrectionFactor of it; beyond ResetThreshold the mapping is
    /// set anew.
    /// </summary>
    public class ClockDriftSettings
    {
        public static readonly ClockDriftSettings Inactive = new ClockDriftSettings(TimeSpan.MaxValue, TimeSpan.MaxValue, 0);

        public ClockDriftSettings(TimeSpan tolerance, TimeSpan resetThreshold, double correctionFactor)
        {
            Tolerance = tolerance;
            ResetThreshold = resetThreshold;
            CorrectionFactor = correctionFactor;
        }

        public TimeSpan Tolerance { get; }

        public TimeSpan ResetThreshold { get; }

        public double CorrectionFactor { get; }

        public bool IsActive => CorrectionFactor > 0 && Tolerance != TimeSpan.MaxValue;
    }
}
