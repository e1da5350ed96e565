// Part of the camera stand-in: M-JPEG over HTTP at /telvonex-cgi/mjpg/video.cgi, a
// multipart/x-mixed-replace stream of JPEG pictures at the query's resolution (WxH) and fps,
// behind the camera's digest or basic login.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace CameraStandIn
{
    /// <summary>
    /// Answers the M-JPEG path after the login by building one multipart part once and writing that
    /// same picture on the detached connection at the query's fps until a write throws IOException.
    /// </summary>
    internal static class StreamMjpeg
    {
        private const string Boundary = "standinboundary";

        public static bool Handle(HttpRequest request, HttpConnection connection)
        {
            if (request.Path != "/telvonex-cgi/mjpg/video.cgi")
            {
                return false;
            }

            if (!connection.Authorize(request, allowBasic: true))
            {
                return true;
            }

            var settings = StreamSettings.FromQuery(request.QueryValue);
            if (settings == null)
            {
                connection.Respond(404, "Not Found", "text/plain", Encoding.ASCII.GetBytes("No such profile"));
                return true;
            }

            var picture = JpegImage.Picture(settings.Width, settings.Height);
            var head = Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture, "--{0}\r\nContent-Type: image/jpeg\r\nContent-Length: {1}\r\n\r\n", Boundary, picture.Length));
            var part = head.Concat(picture).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
            connection.Detached = true;
            try
            {
                connection.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=" + Boundary + "\r\nCache-Control: no-cache\r\nConnection: close\r\n\r\n"));
                var clock = Stopwatch.StartNew();
                for (var frame = 0; ; frame++)
                {
                    var due = TimeSpan.FromSeconds((double)frame / settings.Fps) - clock.Elapsed;
                    if (due > TimeSpan.Zero)
                    {
                        Thread.Sleep(due);
                    }

                    connection.Write(part);
                }
            }
            catch (IOException)
            {
            }

            return true;
        }
    }
}
