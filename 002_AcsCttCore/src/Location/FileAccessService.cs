/*
 * Tests whether a directory can be written to by creating, then deleting, a probe file named
 * AccessTest inside it. HasWriteAccess first clears any leftover probe and then opens the probe
 * through CreateFileStream, which creates the directory when it is missing. It counts as success
 * when the file exists while the stream is open. I/O, unsupported-path and permission errors while
 * opening all count as no access, and the probe is deleted again either way.
 */
using System;
using System.IO;
using Telvonex.Core.Logging;
using CA.Core.Text;

namespace AcsCtt.Core.Location
{
    public class FileAccessService : IFileAccessService
    {
        public bool HasWriteAccess(string path)
        {
            Log.Info($"Checking directory access to '{path}'");

            // A null path throws from Path.Combine here, outside the try, so it is not turned into
            // false.
            string testFilePath = Path.Combine(path, "AccessTest");
            TryDeleteFile(testFilePath);

            bool access = false;

            try
            {
                // FileShare.None opens the probe exclusively. Checking a directory that does not
                // exist creates that directory as a side effect.
                using (CreateFileStream(testFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None, bufferSize: 1024))
                {
                    if (File.Exists(testFilePath))
                    {
                        access = true;
                    }
                }
            }
            catch (IOException ex)
            {
                Log.Debug(ex);
            }
            catch (NotSupportedException ex)
            {
                Log.Debug(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Debug(ex);
            }

            TryDeleteFile(testFilePath);

            return access;
        }

        private static Stream CreateFileStream(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize)
        {
            Log.Debug("Creating file stream for '{0}', mode: {1}, access: {2}, share: {3}, bufferSize: {4}", path, mode, access, share, DataSizeToString.GetByteSizeText(bufferSize));

            CreateDirectoryIfNotExisting(Path.GetDirectoryName(path));
            return new FileStream(path, mode, access, share, bufferSize);
        }

        private static void TryDeleteFile(string path)
        {
            Log.Debug($"Deleting file '{path}'");

            // Delete failures are only logged as warnings, so a probe that cannot be removed does
            // not change the result.
            if (!File.Exists(path))
            {
                return;
            }

            try
            {
                File.Delete(path);
            }
            catch (IOException ex)
            {
                Log.Warn($"Failed to delete file from path {path}, {ex.Message}");
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Warn($"Failed to delete file from path {path}, {ex.Message}");
            }
        }

        private static void CreateDirectoryIfNotExisting(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
    }
}
