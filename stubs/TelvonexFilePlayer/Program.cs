// Stand-in for the external TelvonexFilePlayer.exe that plays the recordings of a test: it opens
// each recording it is given (as written by the stand-in of the COM file writer in
// stubs/TelvonexFileWriter) and prints what it holds, its tracks and per stream the samples and
// their time span, instead of showing them. The printout also goes to TelvonexFilePlayer.log
// beside the program.
// Usage: TelvonexFilePlayer.exe <recording> [<recording> ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Text;
using Telvonex.MediaStreaming;

namespace TelvonexFilePlayer
{
    internal static class Program
    {
        public static int Main(string[] args)
        {
            var output = new StringBuilder();
            var exitCode = 0;
            foreach (var path in args)
            {
                try
                {
                    Describe(path, output);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is MediaException)
                {
                    output.AppendLine(Path.GetFileName(path) + ": cannot be played: " + e.Message);
                    exitCode = 1;
                }
            }

            Console.Write(output);
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TelvonexFilePlayer.log"), output.ToString());
            return exitCode;
        }

        private static void Describe(string path, StringBuilder output)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "TFW1")
                {
                    throw new MediaException("Not a recording.");
                }

                var mediaTypes = TelvonexMediaTypeArray.Parse(reader.ReadBytes(reader.ReadInt32()));
                var tracks = new List<string>();
                if (mediaTypes.VideoMediaType != null)
                {
                    var video = mediaTypes.VideoMediaType;
                    tracks.Add("video " + video.VideoEncoding + " " + video.Width + "x" + video.Height);
                }

                if (mediaTypes.AudioMediaType != null)
                {
                    tracks.Add("audio " + mediaTypes.AudioMediaType.AudioEncoding);
                }

                output.AppendLine(Path.GetFileName(path) + ": " + string.Join(", ", tracks));
                // Per stream number: sample count, bytes, first and last sample time (100 ns).
                var streams = new SortedDictionary<int, long[]>();
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    var streamNumber = reader.ReadInt32();
                    var sampleTime = (long)reader.ReadUInt64();
                    reader.ReadUInt32();
                    var length = reader.ReadInt32();
                    if (reader.ReadBytes(length).Length != length)
                    {
                        throw new MediaException("The recording is cut short.");
                    }

                    long[] stream;
                    if (!streams.TryGetValue(streamNumber, out stream))
                    {
                        stream = new long[] { 0, 0, sampleTime, sampleTime };
                        streams.Add(streamNumber, stream);
                    }

                    stream[0]++;
                    stream[1] += length;
                    stream[2] = Math.Min(stream[2], sampleTime);
                    stream[3] = Math.Max(stream[3], sampleTime);
                }

                foreach (var stream in streams)
                {
                    output.AppendLine(string.Format(CultureInfo.InvariantCulture,
                        "  stream {0}: {1} samples, {2} bytes, {3:0.000} s to {4:0.000} s",
                        stream.Key, stream.Value[0], stream.Value[1], stream.Value[2] / 1e7, stream.Value[3] / 1e7));
                }
            }
        }
    }
}
