namespace AcsCore.MediaFileFormat
{
    using System;

    using Telvonex.Core.Contracts;

    /// <summary>
    /// Estimates a frame rate from frame timestamps as an exponentially smoothed average of the
    /// interval between consecutive frames, reported as its inverse.
    /// </summary>
    internal class FrameRateCalculator
    {
        private readonly double smoothingFactor;

        private double currentSecondsPerSample;

        private DateTime latestSampleTime;

        private int frameCounter;

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameRateCalculator"/> class.
        /// </summary>
        /// <param name="smoothingFactor">
        /// The smoothing factor.
        /// </param>
        public FrameRateCalculator(double smoothingFactor)
        {
            // The factor must lie in [0, 1]; it is the weight given to the newest interval once
            // more than ten frames have been seen.
            Parameter.Requires(0 <= smoothingFactor);
            Parameter.Requires(smoothingFactor <= 1);

            this.smoothingFactor = smoothingFactor;
            this.Reset();
        }

        /// <summary>
        /// Gets the current frame rate.
        /// </summary>
        public double CurrentFrameRate
        {
            get
            {
                // Zero means fewer than two frames have been appended since the last reset, so no
                // interval exists yet.
                if (this.currentSecondsPerSample == 0)
                {
                    return 0;
                }

                return 1 / this.currentSecondsPerSample;
            }
        }

        /// <summary>
        /// Appends a new frame and updates the current frame rate.
        /// </summary>
        /// <param name="timestamp">
        /// The time stamp of the new frame.
        /// </param>
        public void Append(DateTime timestamp)
        {
            // DateTime.MinValue marks the "no frame yet" state set by Reset; the first frame only
            // records its time because there is no interval to measure.
            if (this.latestSampleTime == DateTime.MinValue)
            {
                this.frameCounter = 1;
            }
            else
            {
                this.frameCounter++;

                var secondsSinceLastSample = this.GetSecondsSinceLastSample(timestamp);
                // Frame counter is at least 2 here, which satisfies the precondition of
                // CalculateCurrentSecondsPerSample.
                this.currentSecondsPerSample = this.CalculateCurrentSecondsPerSample(secondsSinceLastSample, this.frameCounter);
            }

            // Timestamps are not required to increase; an earlier timestamp yields a negative
            // interval that is averaged in as is.
            this.latestSampleTime = timestamp;
        }

        /// <summary>
        /// Evaluates the new frame rate with an extra frame.
        /// </summary>
        /// <param name="timestamp">
        /// The time stamp of the new frame.
        /// </param>
        /// <returns>
        /// The new frame rate with the extra frame, or 0 if no frame has been appended.
        /// </returns>
        public double EvaluateAppend(DateTime timestamp)
        {
            // Leaves all state untouched, so callers can test a candidate frame without committing
            // it.
            if (this.latestSampleTime == DateTime.MinValue)
            {
                return 0;
            }
            else
            {
                var secondsSinceLastSample = this.GetSecondsSinceLastSample(timestamp);
                // Uses the count the frame would have after appending, so the result matches what
                // Append would produce.
                var newCurrentSecondsPerSample = this.CalculateCurrentSecondsPerSample(secondsSinceLastSample, this.frameCounter + 1);
                // A zero average interval, for example two frames with equal timestamps, gives
                // positive infinity here rather than the 0 that CurrentFrameRate returns.
                return 1 / newCurrentSecondsPerSample;
            }
        }

        /// <summary>
        /// Resets the state. <see cref="CurrentFrameRate"/> will be 0.
        /// </summary>
        public void Reset()
        {
            this.currentSecondsPerSample = 0;
            this.latestSampleTime = DateTime.MinValue;
            this.frameCounter = 0;
        }

        /// <summary>
        /// For frames 2 to 10 the weight 1/(n-1) makes the result the plain mean of all intervals
        /// so far: intervals 0.04 and 0.06 give 0.04, then 0.5*0.06 + 0.5*0.04 = 0.05. From frame
        /// 11 on, the fixed smoothing factor takes over.
        /// </summary>
        private double CalculateCurrentSecondsPerSample(double secondsSinceLastSample, int frameNumber)
        {
            // Frame 1 has no interval, and a value of 1 would divide by zero in the weight below.
            Parameter.Requires(frameNumber > 1);

            if (frameNumber <= 10)
            {
                // These "first" ten (10) samples must be treated specially because they
                // are used to initialize the calculation of the frame rate.
                var weight = (double)1 / (frameNumber - 1);
                // At frame 2 the weight is 1, so the initial zero average is fully replaced by the
                // first interval.
                return (weight * secondsSinceLastSample) + ((1 - weight) * this.currentSecondsPerSample);
            }
            else
            {
                return (this.smoothingFactor * secondsSinceLastSample) + ((1 - this.smoothingFactor) * this.currentSecondsPerSample);
            }
        }

        private double GetSecondsSinceLastSample(DateTime sampleTime)
        {
            var difference = sampleTime - this.latestSampleTime;
            return difference.TotalSeconds;
        }
    }
}
