/*
 * Decides frame by frame whether video data may pass under a byte-per-second limit. ShouldInclude
 * judges a frame, while Include and Exclude record frames. Two smoothed DataRateCalculators track
 * the rate of included frames and the rate of all sync points. After an exclusion, and after
 * Reset, the limiter waits for a sync point before admitting other frames. Timestamps must rise
 * strictly across all three calls.
 */
using System;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;
using CA.Core.Text;

namespace AcsCore.MediaFileFormat
{
    public class MediaFrameDataRateLimiter
    {
        /// <summary>
        /// Appended to only by Include; ShouldInclude and Exclude only call EvaluateAppend on it to
        /// test a candidate frame.
        /// </summary>
        private readonly DataRateCalculator effectiveDataRateCalculator;
        /// <summary>
        /// Receives every sync point, included or excluded.
        /// </summary>
        private readonly DataRateCalculator syncPointDataRateCalculator;
        /// <summary>
        /// Smaller sync points are counted at this size; with 10000, a 2000-byte sync frame counts
        /// as 10000 bytes.
        /// </summary>
        private readonly uint minimumSyncPointFrameSize;

        private uint limit;
        /// <summary>
        /// True after Reset and after each Exclude; cleared by a sync point in ShouldInclude or by
        /// Include.
        /// </summary>
        private bool isWaitingForSyncPoint;
        /// <summary>
        /// Updated only by Include and Exclude, so ShouldInclude compares against the last recorded
        /// frame.
        /// </summary>
        private DateTime latestTimestamp;

        private readonly ILog log = Log.Create();

        #region Public Api

        public MediaFrameDataRateLimiter(uint minimumSyncPointFrameSize = 0, double effectiveSmoothingFactor = 0.03, double syncPointSmoothingFactor = 0.30)
        {
            // Both smoothing factors must lie in [0, 1].
            Parameter.Requires(0d <= effectiveSmoothingFactor);
            Parameter.Requires(effectiveSmoothingFactor <= 1d);
            Parameter.Requires(0d <= syncPointSmoothingFactor);
            Parameter.Requires(syncPointSmoothingFactor <= 1d);

            effectiveDataRateCalculator = new DataRateCalculator(effectiveSmoothingFactor);
            syncPointDataRateCalculator = new DataRateCalculator(syncPointSmoothingFactor);
            this.minimumSyncPointFrameSize = minimumSyncPointFrameSize;
            log.Debug("Min sync point frame size: {0}", minimumSyncPointFrameSize);

            // Starts in waiting mode, so the first frame included must be a sync point.
            Reset();
        }

        /// <summary>
        /// Data rate limit in bytes/s.
        /// </summary>
        public uint Limit
        {
            get { return limit; }
            set
            {
                log.Debug("Set video data rate limit: {0}/s", DataSizeToString.GetByteSizeText(value));
                limit = value;
            }
        }

        /// <summary>
        /// Set by Exclude and cleared only by Reset.
        /// </summary>
        public bool IsDataRateLimited { get; private set; }

        /// <summary>
        /// A frame included with this method does not influence the output from ShouldInclude. It is used merely
        /// as a statistical input.
        /// </summary>
        public void Include(DateTime timestamp, bool isSyncPoint, int size)
        {
            ThrowIfDecreasingTimestamp(timestamp);
            // While waiting, only a sync point may be included.
            if (isWaitingForSyncPoint && !isSyncPoint)
            {
                throw new MediaException("Received non sync point when waiting for sync point.");
            }
            isWaitingForSyncPoint = false; // Make sure we return to normal mode when we include a sync point frame.
            if (isSyncPoint && size < minimumSyncPointFrameSize) size = (int) minimumSyncPointFrameSize;

            effectiveDataRateCalculator.Append(timestamp, size);
            if (isSyncPoint)
            {
                syncPointDataRateCalculator.Append(timestamp, size);
            }

            LogIncludingFrame(timestamp, isSyncPoint, size);
            latestTimestamp = timestamp;
        }

        /// <summary>
        /// A frame excluded with this method does not influence the output from ShouldInclude. It is used merely
        /// as a statistical input. Most likely this method exists for frame size logging purposes only. But it is used
        /// also to verify that all incoming frames (including and excluding) are monotonically increasing, as this is
        /// not checked in ShouldInclude.
        /// </summary>
        public void Exclude(DateTime timestamp, bool isSyncPoint, int size)
        {
            ThrowIfDecreasingTimestamp(timestamp);
            if (isSyncPoint && size < minimumSyncPointFrameSize) size = (int) minimumSyncPointFrameSize;

            if (isSyncPoint)
            {
                syncPointDataRateCalculator.Append(timestamp, size);
            }
            // The excluded frame is not appended to the effective rate; the evaluated value is
            // only logged.
            double evaluatedDataRate = effectiveDataRateCalculator.EvaluateAppend(timestamp, size);
            LogExcludingFrame(timestamp, isSyncPoint, size, evaluatedDataRate);
            // Later non-sync frames are refused by ShouldInclude until a sync point arrives.
            isWaitingForSyncPoint = true;
            IsDataRateLimited = true;
            latestTimestamp = timestamp;
        }

        public bool ShouldInclude(DateTime timestamp, bool isSyncPoint, int size)
        {
            ThrowIfDecreasingTimestamp(timestamp);
            if (isSyncPoint)
            {
                // Clears waiting mode even when this sync point is then judged over the limit; a
                // following Exclude sets it again.
                isWaitingForSyncPoint = false;
            }
            if (isWaitingForSyncPoint)
            {
                return false;
            }
            if (isSyncPoint && size < minimumSyncPointFrameSize) size = (int) minimumSyncPointFrameSize;
            double evaluatedDataRate = effectiveDataRateCalculator.EvaluateAppend(timestamp, size);
            return ShouldInclude(isSyncPoint, evaluatedDataRate);
        }

        public void Reset()
        {
            effectiveDataRateCalculator.Reset();
            syncPointDataRateCalculator.Reset();
            isWaitingForSyncPoint = true;
            latestTimestamp = DateTime.MinValue;
            IsDataRateLimited = false;
        }
        #endregion

        /// <summary>
        /// Example with Limit 500000: sync rate 600000 and evaluated rate 400000 admit a sync point
        /// but reject a non-sync frame; with both rates above 500000 both are rejected.
        /// </summary>
        private bool ShouldInclude(bool isSyncPoint, double evaluatedDataRate)
        {
            bool excludeBecauseSyncPoint = isSyncPoint && ShouldExcludeSyncPoint(evaluatedDataRate);
            bool excludeBecauseNonSyncPoint = !isSyncPoint && ShouldExcludeNonSyncPoint(evaluatedDataRate);
            return !(excludeBecauseSyncPoint || excludeBecauseNonSyncPoint);
        }

        private void LogIncludingFrame(DateTime timestamp, bool isSyncPoint, int size)
        {
            log.Trace("Including {0:HH:mm:ss.fffffff}, sync point {1}, size {2}, effective rate {3:F1}, sync rate: {4:F1}", timestamp, isSyncPoint, size, effectiveDataRateCalculator.CurrentDataRate, syncPointDataRateCalculator.CurrentDataRate);
        }

        private void LogExcludingFrame(DateTime timestamp, bool isSyncPoint, int size, double evaluatedDataRate)
        {
            log.Trace("Excluding {0:HH:mm:ss.fffffff}, sync point {1}, size {2}, evaluated rate {3:F1}, sync rate: {4:F1}", timestamp, isSyncPoint, size, evaluatedDataRate, syncPointDataRateCalculator.CurrentDataRate);
        }

        private bool ShouldExcludeSyncPoint(double evaluatedDataRate)
        {
            // Both rates must exceed the limit, so sync points pass more easily than other frames.
            return syncPointDataRateCalculator.CurrentDataRate > Limit && evaluatedDataRate > Limit;
        }

        private bool ShouldExcludeNonSyncPoint(double evaluatedDataRate)
        {
            // Either rate over the limit excludes a non-sync frame.
            return syncPointDataRateCalculator.CurrentDataRate > Limit || evaluatedDataRate > Limit;
        }

        private void ThrowIfDecreasingTimestamp(DateTime timestamp)
        {
            // Equal timestamps also throw, so each timestamp is accepted at most once.
            if (timestamp <= latestTimestamp)
            {
                throw new MediaException("Timestamp {0:HH:mm:ss.fffffff} should be higher than latest timestamp {1:HH:mm:ss.fffffff}.",
                    timestamp, latestTimestamp);
            }
        }
    }
}
