// Part of the camera stand-in: RTSP tunnelled in HTTP at /telvonex-media/media.amp. The client's
// GET (with x-sessioncookie) gets the RTSP replies and the interleaved RTP; its POST (same
// cookie) carries the RTSP requests in base64. Both need the camera's login (digest or basic).
// DESCRIBE takes the stream settings from the RTSP URL's query (StreamSettings); each entry of
// TrackProviders may then add or replace tracks (e.g. metadata, recordings).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace CameraStandIn
{
    /// <summary>
    /// Looks at the query of a DESCRIBE's URL and may change the tracks of its stream.
    /// </summary>
    internal delegate void StreamTrackProvider(Func<string, string> query, List<StreamTrack> tracks);

    internal static class StreamRtspTunnel
    {
        public const string Path = "/telvonex-media/media.amp";

        public static readonly List<StreamTrackProvider> TrackProviders = new List<StreamTrackProvider>();

        private static readonly ConcurrentDictionary<string, TunnelSession> Sessions = new ConcurrentDictionary<string, TunnelSession>();

        public static bool Handle(HttpRequest request, HttpConnection connection)
        {
            var cookie = request.Header("x-sessioncookie");
            if (request.Path != Path || cookie == null)
            {
                return false;
            }

            if (!connection.Authorize(request, allowBasic: true))
            {
                return true;
            }

            connection.Detached = true;
            if (request.Method == "GET")
            {
                var session = new TunnelSession(connection);
                Sessions[cookie] = session;
                connection.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/x-rtsp-tunnelled\r\nCache-Control: no-cache\r\nConnection: close\r\n\r\n"));
                try
                {
                    // The client sends nothing more on its GET: this waits until it closes.
                    while (connection.Stream.ReadByte() >= 0)
                    {
                    }
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }

                session.Stop();
                Sessions.TryRemove(cookie, out session);
            }
            else
            {
                TunnelSession session;
                if (Sessions.TryGetValue(cookie, out session))
                {
                    session.ReadRequests(connection);
                }
            }

            return true;
        }

        /// <summary>
        /// The value of one parameter of a URL's query, or null.
        /// </summary>
        public static string QueryValue(string url, string name)
        {
            var query = url.Contains("?") ? url.Substring(url.IndexOf('?') + 1) : string.Empty;
            return new HttpRequest { Query = query }.QueryValue(name);
        }

        private sealed class TunnelSession
        {
            private readonly HttpConnection get;
            private readonly string id = new Random().Next(0x10000000, int.MaxValue).ToString("X8");
            private List<StreamTrack> tracks = new List<StreamTrack>();
            private volatile bool playing;

            public TunnelSession(HttpConnection get)
            {
                this.get = get;
            }

            public void ReadRequests(HttpConnection post)
            {
                var quantum = new StringBuilder();
                var pending = new List<byte>();
                try
                {
                    int b;
                    while ((b = post.Stream.ReadByte()) >= 0)
                    {
                        if (char.IsLetterOrDigit((char)b) || b == '+' || b == '/' || b == '=')
                        {
                            quantum.Append((char)b);
                        }

                        if (quantum.Length == 4)
                        {
                            pending.AddRange(Convert.FromBase64String(quantum.ToString()));
                            quantum.Clear();
                            HandleWholeRequests(pending);
                        }
                    }
                }
                catch (IOException)
                {
                }
            }

            public void Stop()
            {
                playing = false;
                get.Stream.Close();
            }

            private void HandleWholeRequests(List<byte> pending)
            {
                while (true)
                {
                    var text = Encoding.UTF8.GetString(pending.ToArray());
                    var end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    var length = Regex.Match(text.Substring(0, Math.Max(end, 0)), @"Content-Length:\s*(\d+)", RegexOptions.IgnoreCase);
                    var total = end + 4 + (length.Success ? int.Parse(length.Groups[1].Value) : 0);
                    if (end < 0 || pending.Count < total)
                    {
                        return;
                    }

                    pending.RemoveRange(0, total);
                    var lines = text.Substring(0, end).Split(new[] { "\r\n" }, StringSplitOptions.None);
                    var headers = lines.Skip(1).Select(line => line.Split(new[] { ':' }, 2)).Where(pair => pair.Length == 2)
                        .GroupBy(pair => pair[0].Trim(), StringComparer.OrdinalIgnoreCase).ToDictionary(group => group.Key, group => group.First()[1].Trim(), StringComparer.OrdinalIgnoreCase);
                    var requestLine = lines[0].Split(' ');
                    Answer(requestLine[0], requestLine.Length > 1 ? requestLine[1] : string.Empty, headers);
                }
            }

            private void Answer(string method, string url, Dictionary<string, string> headers)
            {
                string cseq;
                headers.TryGetValue("CSeq", out cseq);
                switch (method)
                {
                    case "DESCRIBE":
                        var settings = StreamSettings.FromQuery(name => QueryValue(url, name));
                        if (settings == null)
                        {
                            Reply(cseq, "404 Not Found");
                            return;
                        }

                        tracks = new List<StreamTrack>();
                        if (settings.VideoEncoding == "H264")
                        {
                            tracks.Add(new H264Track(settings));
                        }
                        else if (settings.VideoEncoding == "JPEG")
                        {
                            tracks.Add(new JpegTrack(settings));
                        }
                        else if (settings.VideoEncoding != null)
                        {
                            Reply(cseq, "415 Unsupported Media Type");
                            return;
                        }

                        if (settings.Audio)
                        {
                            tracks.Add(new PcmuTrack());
                        }

                        foreach (var provider in TrackProviders)
                        {
                            provider(name => QueryValue(url, name), tracks);
                        }

                        var address = Program.Settings.Address;
                        var sdp = new StringBuilder("v=0\r\no=- " + id + " 1 IN IP4 " + address + "\r\ns=Camera stand-in\r\nc=IN IP4 0.0.0.0\r\nt=0 0\r\na=control:*\r\n");
                        for (var i = 0; i < tracks.Count; i++)
                        {
                            var track = tracks[i];
                            sdp.Append("m=" + track.Media + " 0 RTP/AVP " + track.PayloadType + "\r\na=control:trackID=" + (i + 1) + "\r\na=rtpmap:" + track.PayloadType + " " + track.RtpMap + "\r\n");
                            if (track.Format != null)
                            {
                                sdp.Append("a=fmtp:" + track.PayloadType + " " + track.Format + "\r\n");
                            }
                        }

                        var contentBase = url.Split('?')[0].TrimEnd('/') + "/";
                        Reply(cseq, "200 OK", sdp.ToString(), "Content-Base: " + contentBase, "Content-Type: application/sdp");
                        return;
                    case "SETUP":
                        var trackId = Regex.Match(url, @"trackID=(\d+)");
                        var interleaved = Regex.Match(headers.ContainsKey("Transport") ? headers["Transport"] : string.Empty, @"interleaved=(\d+)");
                        var index = trackId.Success ? int.Parse(trackId.Groups[1].Value) - 1 : 0;
                        if (index < 0 || index >= tracks.Count || !interleaved.Success)
                        {
                            Reply(cseq, "461 Unsupported Transport");
                            return;
                        }

                        tracks[index].Channel = int.Parse(interleaved.Groups[1].Value);
                        Reply(cseq, "200 OK", null, "Session: " + id + ";timeout=60", "Transport: RTP/AVP/TCP;unicast;interleaved=" + tracks[index].Channel + "-" + (tracks[index].Channel + 1));
                        return;
                    case "PLAY":
                        var playing = tracks.Where(track => track.Channel >= 0).ToList();
                        var random = new Random();
                        var sequences = playing.Select(track => random.Next(0, 0x10000)).ToList();
                        var timestamps = playing.Select(track => (uint)random.Next()).ToList();
                        var rtpInfo = string.Join(",", playing.Select((track, i) => "url=" + url.Split('?')[0].TrimEnd('/') + "/trackID=" + (tracks.IndexOf(track) + 1) + ";seq=" + sequences[i] + ";rtptime=" + timestamps[i]));
                        Reply(cseq, "200 OK", null, "Session: " + id, "Range: npt=0.000-", "RTP-Info: " + rtpInfo);
                        this.playing = true;
                        new Thread(() => Stream(playing, sequences, timestamps)) { IsBackground = true }.Start();
                        return;
                    case "TEARDOWN":
                        Reply(cseq, "200 OK", null, "Session: " + id);
                        Stop();
                        return;
                    case "OPTIONS":
                        Reply(cseq, "200 OK", null, "Public: DESCRIBE, SETUP, PLAY, TEARDOWN, GET_PARAMETER, OPTIONS");
                        return;
                    default:
                        Reply(cseq, "200 OK", null, "Session: " + id);
                        return;
                }
            }

            private void Reply(string cseq, string status, string body = null, params string[] headers)
            {
                var reply = new StringBuilder("RTSP/1.0 " + status + "\r\nCSeq: " + cseq + "\r\n");
                foreach (var header in headers)
                {
                    reply.Append(header).Append("\r\n");
                }

                reply.Append("Content-Length: " + Encoding.UTF8.GetByteCount(body ?? string.Empty) + "\r\n\r\n" + body);
                Send(Encoding.UTF8.GetBytes(reply.ToString()));
            }

            private void Send(byte[] data)
            {
                try
                {
                    get.Write(data);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    playing = false;
                }
            }

            /// <summary>
            /// Sends the frames of the tracks each at its own pace as interleaved RTP packets.
            /// </summary>
            private void Stream(List<StreamTrack> played, List<int> sequences, List<uint> timestamps)
            {
                var clock = Stopwatch.StartNew();
                var frames = new int[played.Count];
                var ssrc = new Random().Next();
                while (playing)
                {
                    var next = Enumerable.Range(0, played.Count).OrderBy(i => frames[i] * played[i].Interval.TotalMilliseconds).First();
                    var due = TimeSpan.FromMilliseconds(frames[next] * played[next].Interval.TotalMilliseconds) - clock.Elapsed;
                    if (due > TimeSpan.Zero)
                    {
                        Thread.Sleep(due);
                    }

                    var track = played[next];
                    var timestamp = timestamps[next] + (uint)(frames[next] * track.Interval.TotalSeconds * track.ClockRate);
                    var payloads = track.Frame(frames[next]++);
                    for (var i = 0; i < payloads.Count && playing; i++)
                    {
                        var packet = new byte[16 + payloads[i].Length];
                        var sequence = sequences[next]++;
                        packet[0] = (byte)'$';
                        packet[1] = (byte)track.Channel;
                        packet[2] = (byte)((packet.Length - 4) >> 8);
                        packet[3] = (byte)(packet.Length - 4);
                        packet[4] = 0x80;
                        packet[5] = (byte)(track.PayloadType | (i == payloads.Count - 1 ? 0x80 : 0));
                        packet[6] = (byte)(sequence >> 8);
                        packet[7] = (byte)sequence;
                        BitConverter.GetBytes(timestamp).Reverse().ToArray().CopyTo(packet, 8);
                        BitConverter.GetBytes(ssrc + next).Reverse().ToArray().CopyTo(packet, 12);
                        payloads[i].CopyTo(packet, 16);
                        Send(packet);
                    }
                }
            }
        }
    }
}
