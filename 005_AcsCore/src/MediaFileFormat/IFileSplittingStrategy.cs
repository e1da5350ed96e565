using System.Diagnostics.CodeAnalysis;

namespace AcsCore.MediaFileFormat
{
    /// <summary>
    /// A strategy for analyzing logic for file splitting. The actual splitting of file
    /// must be implemented by the client.
    /// </summary>
    /// <remarks>Extracted from TELVONEX Medisink Project (Telvonex.Media.Sink.Recorder)</remarks>
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces", Justification = "Empty for now but it might need to be extended later.")]
    public interface IFileSplittingStrategy
    {
        /// <summary>
        /// Should a file splitting occur?
        /// </summary>
        /// <param name="writer">writer to consider for file splitting</param>
        /// <returns>Whether or not the file should be split</returns>
        bool ShouldSplitFile(IMediaFormatWriter writer);
    }
}
