/*
 * Splitting policy with two thresholds on the media writer's current position, each met at or
 * above its limit.
 */
namespace AcsCore.MediaFileFormat
{
    public class FileSizeSplittingStrategyExtended : IFileSplittingStrategyExtended
    {
        private readonly long desiredMaxFileSize;

        private readonly long requiredMaxFileSize;

        public FileSizeSplittingStrategyExtended(long desiredMaxFileSize, long requiredMaxFileSize)
        {
            this.desiredMaxFileSize = desiredMaxFileSize;
            this.requiredMaxFileSize = requiredMaxFileSize;
        }

        public bool ShouldSplitFile(IMediaFormatWriter writer)
        {
            return writer.CurrentPosition >= this.desiredMaxFileSize;
        }

        /// <summary>
        /// With desired 90 and required 100, position 95 gives a should-split but not a must-split.
        /// </summary>
        public bool MustSplitFile(IMediaFormatWriter writer)
        {
            return writer.CurrentPosition >= this.requiredMaxFileSize;
        }
    }
}
