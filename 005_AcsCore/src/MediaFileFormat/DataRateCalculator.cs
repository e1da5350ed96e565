/*
 * Estimates a data rate, in size units per second, from timestamped samples. It keeps exponential
 * moving averages of the gap between samples and of the sample size, and divides one by the other.
 * Append updates both averages, and EvaluateAppend computes the rate Append would produce without
 * changing any state. Reset restores the empty state that the constructor also starts from.
 */
namespace AcsCore.MediaFileFormat
{
    using System;

    using Telvonex.Core.Contracts;

    internal class DataRateCalculator
    {
        /// <summary>
        /// Weight of the newest sample in both averages, checked to lie in [0, 1]. At 1 only the
        /// latest sample counts. At 0 the data average never leaves 0, so the rate stays 0.
        /// </summary>
        private readonly double smoothingFactor;

        private double currentSecondsPerSample;

        private double currentDataPerSample;

        /// <summary>
        /// DateTime.MinValue marks that no sample has been appended since construction or Reset.
        /// </summary>
        private DateTime latestSampleTime;

        public DataRateCalculator(double smoothingFactor)
        {
            Parameter.Requires(0.0 <= smoothingFactor);
            Parameter.Requires(smoothingFactor <= 1.0);

            this.smoothingFactor = smoothingFactor;

            this.Reset();
        }

        public double CurrentDataRate
        {
            get
            {
                // A zero average interval means fewer than two samples have been paired, so the
                // rate is reported as 0 instead of dividing.
                if (this.currentSecondsPerSample == 0)
                {
                    return 0;
                }

                return this.currentDataPerSample / this.currentSecondsPerSample;
            }
        }

        public void Append(DateTime timestamp, int size)
        {
            // The first sample only records its time. Its size is discarded because there is no
            // interval to pair it with.
            if (this.latestSampleTime == DateTime.MinValue)
            {
                this.currentDataPerSample = 0;
            }
            else if (this.currentSecondsPerSample == 0)
            {
                // The second sample seeds the interval average with the raw gap, while the size is
                // already smoothed against 0. With factor 0.5 and samples of 100 at t, 200 at t+1s
                // and 300 at t+3s, seconds go 1 then 0.5*2+0.5*1=1.5. Data goes 100 then
                // 0.5*300+0.5*100=200, so the rates are 100 then about 133.
                this.currentSecondsPerSample = this.GetSecondsSinceLastSample(timestamp);
                this.currentDataPerSample = this.CalculateCurrentDataPerSample(size);
            }
            else
            {
                var secondsSinceLastSample = this.GetSecondsSinceLastSample(timestamp);
                this.currentSecondsPerSample = this.CalculateCurrentSecondsPerSample(secondsSinceLastSample);
                this.currentDataPerSample = this.CalculateCurrentDataPerSample(size);
            }

            this.latestSampleTime = timestamp;
        }

        /// <summary>
        /// Follows the same three cases as Append, but keeps the new averages in locals, so the
        /// caller can preview a sample's effect on the rate.
        /// </summary>
        public double EvaluateAppend(DateTime timestamp, int size)
        {
            if (this.latestSampleTime == DateTime.MinValue)
            {
                return 0;
            }
            else if (this.currentSecondsPerSample == 0)
            {
                var secondsSinceLastSample = this.GetSecondsSinceLastSample(timestamp);

                return this.CalculateCurrentDataPerSample(size) / secondsSinceLastSample;
            }
            else
            {
                var secondsSinceLastSample = this.GetSecondsSinceLastSample(timestamp);
                var newCurrentSecondsPerSample = this.CalculateCurrentSecondsPerSample(secondsSinceLastSample);

                return this.CalculateCurrentDataPerSample(size) / newCurrentSecondsPerSample;

            }

           
        }

        private double CalculateCurrentSecondsPerSample(double secondsSinceLastSample)
        {
            return (this.smoothingFactor * secondsSinceLastSample) + ((1.0 - this.smoothingFactor) * this.currentSecondsPerSample);
        }

        

        public void Reset()
        {
            this.currentSecondsPerSample = 0;
            this.currentDataPerSample = 0;

            this.latestSampleTime = DateTime.MinValue;
        }

        private double GetSecondsSinceLastSample(DateTime sampleTime)
        {
            return (sampleTime - this.latestSampleTime).TotalSeconds;
        }

        private double CalculateCurrentDataPerSample(int size)
        {
            return (this.smoothingFactor * size) + ((1.0 - this.smoothingFactor) * this.currentDataPerSample);
        }
    }
}
