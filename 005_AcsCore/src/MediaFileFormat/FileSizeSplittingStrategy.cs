/*
 * Asks for a file split once the media writer's current position reaches or passes a fixed desired
 * maximum size.
 */
namespace AcsCore.MediaFileFormat
{
    public class FileSizeSplittingStrategy : IFileSplittingStrategy
    {
        private readonly long desiredMaxFileSize;

        public FileSizeSplittingStrategy(long desiredMaxFileSize)
        {
            this.desiredMaxFileSize = desiredMaxFileSize;
        }

        public bool ShouldSplitFile(IMediaFormatWriter writer)
        {
            return writer.CurrentPosition >= this.desiredMaxFileSize;
        }
    }
}
