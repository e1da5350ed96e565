/*
 * Reports whether a path can be written to; used to validate output directories.
 */
namespace AcsCtt.Core.Location
{
    public interface IFileAccessService
    {
        bool HasWriteAccess(string path);
    }
}
