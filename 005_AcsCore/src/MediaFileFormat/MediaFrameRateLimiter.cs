using System;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;

namespace AcsCore.MediaFileFormat
{
    /// <summary>
    /// Frame-count counterpart of the data-rate limiter: it keeps the smoothed frames per second
    /// under Limit and drops frames until the next sync point.
    /// </summary>
    public class MediaFrameRateLimiter : IMediaFrameRateLimiter
    {
        private readonly FrameRateCalculator effectiveFrameRateCalculator;
        private readonly FrameRateCalculator syncPointFrameRateCalculator;

        private double limit;
        private bool isWaitingForSyncPoint;
        private DateTime latestTimestamp;

        private readonly ILog log = Log.Create();

        #region Public Api

        public MediaFrameRateLimiter(double effectiveSmoothingFactor = 0.03, double syncPointSmoothingFactor = 0.30)
        {
            Parameter.Requires(0d <= effectiveSmoothingFactor);
            Parameter.Requires(effectiveSmoothingFactor <= 1d);
            Parameter.Requires(0d <= syncPointSmoothingFactor);
            Parameter.Requires(syncPointSmoothingFactor <= 1d);

            effectiveFrameRateCalculator = new FrameRateCalculator(effectiveSmoothingFactor);
            syncPointFrameRateCalculator = new FrameRateCalculator(syncPointSmoothingFactor);

            Reset();
        }

        public double Limit
        {
            get { return limit; }
            set
            {
                // A zero or negative limit is rejected, so every rate comparison has a positive
                // threshold.
                Parameter.Requires(value > 0);

                log.Debug("Set video frame rate limit: {0:F1} fps", value);
                limit = value;
            }
        }

        /// <summary>
        /// A frame included with this method does not influence the output from ShouldInclude. It is used merely
        /// as a statistical input.
        /// </summary>
        public void Include(DateTime timestamp, bool isSyncPoint)
        {
            ThrowIfDecreasingTimestamp(timestamp);

            if (isWaitingForSyncPoint && !isSyncPoint)
            {
                throw new MediaException("Received non sync point when waiting for sync point.");
            }
            isWaitingForSyncPoint = false; // Make sure we return to normal mode when we include a sync point frame.

            LogIncludingFrame(timestamp, isSyncPoint);
            effectiveFrameRateCalculator.Append(timestamp);
            if (isSyncPoint)
            {
                syncPointFrameRateCalculator.Append(timestamp);
            }
            latestTimestamp = timestamp;
        }

        /// <summary>
        /// A frame excluded with this method does not influence the output from ShouldInclude. It is used merely
        /// as a statistical input. Most likely this method exists for frame size logging purposes only. But it is used
        /// also to verify that all incoming frames (including and excluding) are monotonically increasing, as this is
        /// not checked in ShouldInclude.
        /// </summary>
        public void Exclude(DateTime timestamp, bool isSyncPoint)
        {
            ThrowIfDecreasingTimestamp(timestamp);

            if (isSyncPoint)
            {
                syncPointFrameRateCalculator.Append(timestamp);
            }
            double effectiveFrameRate = effectiveFrameRateCalculator.EvaluateAppend(timestamp);
            LogExcludingFrame(timestamp, isSyncPoint, effectiveFrameRate);
            isWaitingForSyncPoint = true;
            IsFrameRateLimited = true;
            latestTimestamp = timestamp;
        }

        public bool ShouldInclude(DateTime timestamp, bool isSyncPoint)
        {
            // Unlike the data-rate limiter, the wait check comes before the timestamp check, so
            // frames refused while waiting are not checked for order.
            if (isSyncPoint)
            {
                isWaitingForSyncPoint = false;
            }
            if (isWaitingForSyncPoint)
            {
                return false;
            }
            ThrowIfDecreasingTimestamp(timestamp);

            double evaluatedFrameRate = effectiveFrameRateCalculator.EvaluateAppend(timestamp);
            // For sync points, the sync-point rate is evaluated including this frame; non-sync
            // frames use the current sync rate instead.
            bool excludeBecauseSyncPoint = isSyncPoint && ShouldExcludeSyncPoint(
                syncPointFrameRateCalculator.EvaluateAppend(timestamp), evaluatedFrameRate);
            // Timestamps are supposed to be monotonically increasing, so ShouldInclude must be called exactly once per timestamp
            // at the most. If no frame is allowed with equal timestamp, that means that every possible rate evaluation
            // must be larger than 0. Current rate is >= 0, so only evaluate rate for this timestamp.
            bool excludeBecauseNonSyncPoint = !isSyncPoint && ShouldExcludeNonSyncPoint(evaluatedFrameRate);
            return !(excludeBecauseSyncPoint || excludeBecauseNonSyncPoint);
        }

        public bool IsFrameRateLimited { get; private set; }

        public void Reset()
        {
            effectiveFrameRateCalculator.Reset();
            syncPointFrameRateCalculator.Reset();
            isWaitingForSyncPoint = true;
            latestTimestamp = DateTime.MinValue;
            IsFrameRateLimited = false;
        }
        #endregion

        private void LogIncludingFrame(DateTime timestamp, bool isSyncPoint)
        {
            log.Trace("Including {0:HH:mm:ss.fffffff}, sync point {1}, effective rate {2:F2}, sync rate: {3:F2}", timestamp, isSyncPoint, effectiveFrameRateCalculator.CurrentFrameRate, syncPointFrameRateCalculator.CurrentFrameRate);
        }

        private void LogExcludingFrame(DateTime timestamp, bool isSyncPoint, double evaluatedFrameRate)
        {
            log.Trace("Excluding {0:HH:mm:ss.fffffff}, sync point {1}, effective rate {2:F2}, sync rate: {3:F2}", timestamp, isSyncPoint, evaluatedFrameRate, syncPointFrameRateCalculator.CurrentFrameRate);
        }

        private bool ShouldExcludeSyncPoint(double evaluatedSyncPointFrameRate, double evaluatedFrameRate)
        {
            // Both rates, including this frame, must exceed the limit before a sync point is
            // dropped.
            return evaluatedSyncPointFrameRate > Limit && evaluatedFrameRate > Limit;
        }

        private bool ShouldExcludeNonSyncPoint(double evaluatedFrameRate)
        {
            return syncPointFrameRateCalculator.CurrentFrameRate > Limit || evaluatedFrameRate > Limit;
        }

        private void ThrowIfDecreasingTimestamp(DateTime timestamp)
        {
            if (timestamp <= latestTimestamp)
            {
                throw new MediaException("Timestamp {0:HH:mm:ss.fffffff} should be higher than latest timestamp {1:HH:mm:ss.fffffff}.",
                    timestamp, latestTimestamp);
            }
        }
    }
}
