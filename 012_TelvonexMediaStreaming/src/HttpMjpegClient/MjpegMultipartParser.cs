/*
 * Accumulates stream bytes in a growing buffer and, after each Write, cuts as many whole parts
 * from its front as it can, keeping the rest for the next Write. ParsePart reads one part's
 * headers and takes the boundary from the first boundary line it meets. It finds the body by
 * Content-Length or by searching for that boundary. An incomplete part returns 0 and waits for
 * more bytes.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Telvonex.MediaStreaming.HttpMjpegClient
{
    /// <summary>
    /// Splits a multipart/x-mixed-replace body into its parts: each part's headers start with
    /// the boundary line; its body has the length its Content-Length gives, or else ends where
    /// the next boundary line starts. Each part's body is written to Output in one Write.
    /// </summary>
    public class MjpegMultipartParser : IByteWriteFilter
    {
        /// <summary>
        /// More than this many bytes without the blank line that ends the headers makes ParsePart
        /// throw.
        /// </summary>
        private const int MaxHeadLength = 8192;

        private byte[] buffer = new byte[256 * 1024];
        private int count;
        /// <summary>
        /// Set once from the first boundary line, with a leading CRLF so it matches the line break
        /// before the next part. Start clears it.
        /// </summary>
        private byte[] boundary;

        public IByteWriteFilter Output { get; set; }

        public void Start()
        {
            count = 0;
            boundary = null;
            Output.Start();
        }

        public void Stop()
        {
            Output.Stop();
        }

        public void Write(byte[] data, int offset, int length)
        {
            if (count + length > buffer.Length)
            {
                // Grows to double its size or to just fit. With 262144 bytes, 200000 held and
                // 100000 arriving, it becomes 524288.
                Array.Resize(ref buffer, Math.Max(buffer.Length * 2, count + length));
            }

            Buffer.BlockCopy(data, offset, buffer, count, length);
            count += length;
            var position = 0;
            for (var used = ParsePart(0); used > 0; used = ParsePart(position))
            {
                position += used;
            }

            // Moves the unparsed tail to the front, so the next Write parses again from index 0.
            Buffer.BlockCopy(buffer, position, buffer, 0, count - position);
            count -= position;
        }

        private static int IndexOf(byte[] data, int start, int end, byte[] pattern)
        {
            for (var i = start; i <= end - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }

                if (j == pattern.Length)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Handles the part at the position; returns the bytes used, or 0 when it is not whole.
        /// </summary>
        private int ParsePart(int position)
        {
            var headEnd = IndexOf(buffer, position, count, Encoding.ASCII.GetBytes("\r\n\r\n"));
            if (headEnd < 0)
            {
                if (count - position > MaxHeadLength)
                {
                    throw new MediaException("No part headers in the multipart stream.");
                }

                return 0;
            }

            var head = Encoding.ASCII.GetString(buffer, position, headEnd - position);
            var boundaryLine = Regex.Match(head, @"^--(\S+)", RegexOptions.Multiline);
            var bodyStart = headEnd + 4;
            if (!boundaryLine.Success)
            {
                // Headers without a boundary line are consumed up to and including the blank line
                // and are dropped.
                return bodyStart - position;
            }

            boundary = boundary ?? Encoding.ASCII.GetBytes("\r\n--" + boundaryLine.Groups[1].Value);
            var contentLength = Regex.Match(head, @"^Content-Length:\s*(\d+)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            // Without Content-Length, a boundary not yet buffered makes IndexOf return -1, giving
            // a negative length, which waits for more bytes.
            var bodyLength = contentLength.Success
                ? int.Parse(contentLength.Groups[1].Value, CultureInfo.InvariantCulture)
                : IndexOf(buffer, bodyStart, count, boundary) - bodyStart;
            if (bodyLength < 0 || bodyStart + bodyLength > count)
            {
                return 0;
            }

            // A fresh copy, since buffer is reused and shifted after this call.
            var part = new byte[bodyLength];
            Buffer.BlockCopy(buffer, bodyStart, part, 0, bodyLength);
            Output.Write(part, 0, bodyLength);
            return bodyStart + bodyLength - position;
        }
    }
}
