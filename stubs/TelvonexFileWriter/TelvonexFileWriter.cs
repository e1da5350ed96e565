// Stand-in for the Windows-only COM file-writer library and its TelvonexFileWriter class
// (COM activation by CLSID aborts Mono). It is not a real ASF writer: it writes the media type and
// each sample with its stream number and time into the file, with only the members the two
// AsfWriters call. Layout (little-endian): "TFW1", int32 media type length, media type bytes; then
// per sample: int32 stream number, uint64 sample time (100 ns), uint32 offset, int32 length, data.
using System;
using System.IO;
using System.Text;

namespace AXISFILEWRITERLib
{
    public class TelvonexFileWriter
    {
        /// <summary>
        /// The Options bit that asks for unbuffered file writes.
        /// </summary>
        private const int DisableFileWriteIoBuffering = 2;

        private BinaryWriter writer;

        public bool AddSignature { get; set; }

        public string SignaturePassword { get; set; }

        public int Options { get; set; }

        /// <summary>
        /// There is no runtime to be missing, so recording is always possible.
        /// </summary>
        public bool CheckRecordingCapability()
        {
            return true;
        }

        public void BeginRecord(string filePath, byte[] mediaType)
        {
            var options = (Options & DisableFileWriteIoBuffering) != 0 ? FileOptions.WriteThrough : FileOptions.None;
            writer = new BinaryWriter(new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read, 4096, options));
            writer.Write(Encoding.ASCII.GetBytes("TFW1"));
            writer.Write(mediaType.Length);
            writer.Write(mediaType);
        }

        public void WriteStreamSample(int streamNumber, ulong sampleTime, uint offset, byte[] sample)
        {
            if (writer == null)
            {
                throw new InvalidOperationException("BeginRecord has not been called.");
            }

            writer.Write(streamNumber);
            writer.Write(sampleTime);
            writer.Write(offset);
            writer.Write(sample.Length);
            writer.Write(sample);
        }

        public void EndRecording()
        {
            if (writer != null)
            {
                writer.Close();
                writer = null;
            }
        }
    }
}
