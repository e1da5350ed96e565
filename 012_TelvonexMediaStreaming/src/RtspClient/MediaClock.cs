/*
 * Maps the RTP timestamps of one track to UTC frame times. It adds up the signed timestamp steps
 * since an anchor and scales them by the clock rate from a base time. When drift correction is
 * active, each call compares the mapped time with the local clock and moves a correction offset
 * toward the first lag it measured. Each result is at least one tick later than the one before,
 * and the first call reports the mapping through a callback.
 */
using System;

namespace Telvonex.MediaStreaming.RtspClient
{
    /// <summary>
    /// Turns the RTP times of a track into frame times: the track's time at PLAY (or its first
    /// packet) maps to the base time, later times follow the RTP clock, kept near the local
    /// clock by the clock drift settings, and always increasing.
    /// </summary>
    internal sealed class MediaClock
    {
        private readonly int clockRate;
        private readonly uint? playTimestamp;
        private readonly DateTime baseTime;
        private readonly ClockDriftSettings drift;
        private readonly Action<DateTime, DateTime> mappingUpdated;
        private bool started;
        private uint lastTimestamp;
        private long elapsed;
        private long correction;
        private long? latency;
        private DateTime last = DateTime.MinValue;

        public MediaClock(int clockRate, uint? playTimestamp, DateTime baseTime, ClockDriftSettings drift, Action<DateTime, DateTime> mappingUpdated)
        {
            // A non-positive rate falls back to 90000.
            this.clockRate = clockRate > 0 ? clockRate : 90000;
            this.playTimestamp = playTimestamp;
            this.baseTime = baseTime.Kind == DateTimeKind.Local ? baseTime.ToUniversalTime() : DateTime.SpecifyKind(baseTime, DateTimeKind.Utc);
            this.drift = drift;
            this.mappingUpdated = mappingUpdated;
        }

        public DateTime ToTime(uint timestamp)
        {
            var first = !started;
            if (first)
            {
                lastTimestamp = playTimestamp ?? timestamp;
                started = true;
            }

            // Unsigned subtraction wraps, and the int cast turns it into a signed step: from
            // 4294967000 to 200 the step is 496, and a slightly older timestamp gives a negative
            // step.
            elapsed += (int)(timestamp - lastTimestamp);
            lastTimestamp = timestamp;
            if (drift.IsActive)
            {
                var lag = (DateTime.UtcNow - Time()).Ticks;
                latency = latency ?? lag;
                // The first lag measured is the reference. A change past ResetThreshold is taken
                // whole; one past Tolerance is taken only in part, scaled by CorrectionFactor.
                var difference = lag - latency.Value;
                if (Math.Abs(difference) > drift.ResetThreshold.Ticks)
                {
                    correction += difference;
                }
                else if (Math.Abs(difference) > drift.Tolerance.Ticks)
                {
                    correction += (long)(difference * drift.CorrectionFactor);
                }
            }

            var time = Time();
            if (time <= last)
            {
                time = last.AddTicks(1);
            }

            last = time;
            if (first)
            {
                mappingUpdated?.Invoke(time, DateTime.UtcNow);
            }

            return time;
        }

        private DateTime Time()
        {
            // At 90000 Hz, 45000 elapsed units add 0.5 s, or 5,000,000 ticks, before the
            // correction is added.
            return baseTime.AddTicks((elapsed * TimeSpan.TicksPerSecond / clockRate) + correction);
        }
    }
}
