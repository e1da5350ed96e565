/*
 * Opens two HTTP connections to one destination, and both carry the same random cookie. The GET
 * connection is read for RTSP replies and later for the media stream. The POST connection is
 * written with each RTSP request as base64 text. Start runs the whole RTSP exchange synchronously
 * over this pair, sets up only tracks whose encoding has a depacketizer, and records for the
 * parser each track's channel, the session id, the PLAY time and each track's RTP time. A timer
 * then repeats GET_PARAMETER as a keep-alive. Start's connecting step, EndStreaming,
 * AbortStreaming and the keep-alive share one lock and the ended flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Telvonex.MediaStreaming.Protocols.Rtsp;
using Telvonex.MediaStreaming.RtspClient.HttpConnection;

namespace Telvonex.MediaStreaming.RtspClient
{
    /// <summary>
    /// The RTSP session tunnelled in HTTP: a GET connection that carries the RTSP replies and
    /// the interleaved RTP, and a POST connection that carries the RTSP requests in base64,
    /// both with the same x-sessioncookie. Start logs in and runs DESCRIBE, SETUP (each track
    /// interleaved), GET_PARAMETER and PLAY; then Read gives the bytes of the GET connection.
    /// EndStreaming sends TEARDOWN.
    /// </summary>
    internal sealed class HttpRtspTunnel : ISourceFilter, IByteReadFilter
    {
        private readonly HttpRtspClientConfiguration configuration;
        private readonly RtspClientSessionParameters session;
        private readonly HttpConnectionConfiguration http;
        /// <summary>
        /// Start takes this lock when it stores the connections, and the end, abort and keep-alive
        /// paths take it too, so none of them sees a half-stored pair of connections.
        /// </summary>
        private readonly object syncRoot = new object();
        private HttpStreamConnection get;
        private HttpStreamConnection post;
        private Timer keepAlive;
        private string sessionId;
        /// <summary>
        /// Holds the last CSeq used. It is not reset by Start, so numbers keep counting across
        /// restarts of the same instance.
        /// </summary>
        private int sequence;
        /// <summary>
        /// It is volatile because Read's stop predicate and the keep-alive timer read it on threads
        /// other than the one ending the stream.
        /// </summary>
        private volatile bool ended;

        public HttpRtspTunnel(HttpRtspClientConfiguration configuration)
        {
            this.configuration = configuration;
            session = configuration.RtspClientSessionParameters;
            http = configuration.HttpConnectionConfiguration;
        }

        /// <summary>
        /// The tracks set up, each with its interleaved channel.
        /// </summary>
        public List<RtpTrack> Tracks { get; } = new List<RtpTrack>();

        /// <summary>
        /// The local time at which the device answered PLAY.
        /// </summary>
        public DateTime PlayTime { get; private set; }

        public void Start()
        {
            // Resets the per-session state so the instance can be started again; an end requested
            // before this line is therefore forgotten.
            ended = false;
            sessionId = null;
            Tracks.Clear();
            var authenticator = new HttpAuthenticator(http.Credential, http.AllowBasicAuthentication && session.AllowBasicAuthentication);
            // The cookie ties the GET and POST connections into one tunnel; it is the first 22 of
            // the 32 hex digits of a new GUID.
            var cookie = Guid.NewGuid().ToString("N").Substring(0, 22);
            configuration.Log.Debug("Opening the RTSP tunnel to {0} for {1}", http.Destination, session.RtspStreamUri);
            // The GET connection is opened outside the lock, so EndStreaming can run while it
            // connects; the check under the lock below catches that case.
            var getConnection = HttpStreamConnection.Open(http.Destination, http, authenticator, "x-sessioncookie: " + cookie, "Accept: application/x-rtsp-tunnelled", "Pragma: no-cache", "Cache-Control: no-cache");
            lock (syncRoot)
            {
                get = getConnection;
                // If the stream was ended meanwhile, no POST connection is opened and whatever is
                // open is closed before throwing.
                post = ended ? null : HttpStreamConnection.Connect(http.Destination, http);
                if (ended)
                {
                    Close();
                    throw new MediaException("The stream was ended while connecting.");
                }
            }

            // The POST request head is sent once; every later RTSP request is written into its
            // body by Send, not as a new HTTP request.
            post.WriteRequest("POST", http.Destination, http, authenticator, "x-sessioncookie: " + cookie, "Content-Type: application/x-rtsp-tunnelled", "Content-Length: 32767", "Pragma: no-cache", "Cache-Control: no-cache");

            var url = session.RtspStreamUri.ToString();
            var description = Request("DESCRIBE", url, "Accept: application/sdp");
            // Relative control URLs of the tracks are resolved against Content-Base, or against
            // the request URL when the device gives none.
            var baseUrl = description.Head.Header("Content-Base") ?? url;
            var channel = 0;
            foreach (var media in MediaDescription.Parse(Encoding.UTF8.GetString(description.Body)))
            {
                // Tracks without a depacketizer, and audio when SkipAudio is set, get no SETUP and
                // use up no channel numbers.
                if (!RtpTrack.IsSupported(media) || (session.SkipAudio && media.Media == "audio"))
                {
                    configuration.Log.Debug("Not setting up {0} {1}", media.Media, media.EncodingName);
                    continue;
                }

                var track = new RtpTrack(media, ControlUrl(baseUrl, media.Control), channel);
                // Asks for RTP on the even channel and RTCP on the next one: the first track set
                // up proposes 0-1, the second 2-3.
                var setup = Request("SETUP", track.Url, "Transport: RTP/AVP/TCP;unicast;interleaved=" + channel + "-" + (channel + 1));
                // Only the first SETUP's Session header is kept, without its parameters:
                // '12345678;timeout=60' gives '12345678', which Send then adds to every later
                // request.
                sessionId = sessionId ?? setup.Head.Header("Session")?.Split(';')[0].Trim();
                var interleaved = Regex.Match(setup.Head.Header("Transport") ?? string.Empty, @"interleaved=(\d+)");
                // The device may answer with other channels, and its first interleaved number
                // wins; the next proposal still advances from this loop's own counter.
                track.Channel = interleaved.Success ? int.Parse(interleaved.Groups[1].Value, CultureInfo.InvariantCulture) : channel;
                Tracks.Add(track);
                channel += 2;
            }

            if (Tracks.Count == 0)
            {
                throw new MediaException("The stream {0} has no track this client can receive.", url);
            }

            GetParameters(url);
            var play = Request("PLAY", url, "Range: npt=0-");
            PlayTime = DateTime.UtcNow;
            SetRtpInfo(play.Head.Header("RTP-Info"));
            // The keep-alive runs only for an interval above zero and below one day, with the same
            // value for the first delay and the period.
            var interval = http.EmitEarlyKeepAliveTimeout;
            if (interval > TimeSpan.Zero && interval < TimeSpan.FromDays(1))
            {
                keepAlive = new Timer(_ => SendKeepAlive(url), null, interval, interval);
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            // The RTSP replies were already consumed from this connection by Start, so reads carry
            // on with whatever the device sends after the PLAY reply.
            return get.ReadStream(buffer, offset, count, () => ended, http.Destination);
        }

        public void EndStreaming()
        {
            lock (syncRoot)
            {
                // A second call does nothing, so TEARDOWN goes out at most once.
                if (ended)
                {
                    return;
                }

                ended = true;
                keepAlive?.Dispose();
                // TEARDOWN is sent only once a SETUP gave a session id. No reply is awaited, and
                // an IOException while writing is only logged.
                if (sessionId != null && post != null)
                {
                    try
                    {
                        Send("TEARDOWN", session.RtspStreamUri.ToString());
                    }
                    catch (IOException e)
                    {
                        configuration.Log.Debug("Could not send TEARDOWN: {0}", e.Message);
                    }
                }

                Close();
            }
        }

        public void AbortStreaming()
        {
            // Unlike EndStreaming, there is no TEARDOWN and no early return, so this can run after
            // an end or repeatedly; Dispose relies on it.
            lock (syncRoot)
            {
                ended = true;
                keepAlive?.Dispose();
                Close();
            }
        }

        public void Dispose()
        {
            AbortStreaming();
        }

        private static string ControlUrl(string baseUrl, string control)
        {
            // An empty or '*' control means the aggregate URL, and an absolute rtsp control is
            // used as is. Anything else goes after one slash, so a base ending in '/stream/' with
            // control 'track1' gives '.../stream/track1'.
            if (string.IsNullOrEmpty(control) || control == "*")
            {
                return baseUrl;
            }

            return control.StartsWith("rtsp://", StringComparison.OrdinalIgnoreCase) ? control : baseUrl.TrimEnd('/') + "/" + control;
        }

        private void GetParameters(string url)
        {
            if (session.ParameterNamesToGet.Count == 0)
            {
                return;
            }

            // Each name goes on its own line ending in CRLF; with no names, no GET_PARAMETER is
            // sent here at all.
            var body = string.Concat(session.ParameterNamesToGet.Select(name => name + "\r\n"));
            var reply = RequestWithBody("GET_PARAMETER", url, body, "Content-Type: text/parameters");
            // Each reply line is split at its first colon. Trim removes the carriage return left
            // by splitting on LF, and lines with no colon or nothing before it are skipped.
            foreach (var line in Encoding.UTF8.GetString(reply.Body).Split('\n'))
            {
                var colon = line.IndexOf(':');
                if (colon > 0)
                {
                    configuration.StreamParameterReceived?.Invoke(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                }
            }
        }

        private void SetRtpInfo(string rtpInfo)
        {
            foreach (var entry in (rtpInfo ?? string.Empty).Split(','))
            {
                // Each comma-separated entry is split into fields at ';', and each field into key
                // and value at its first '=', so a value may hold further '='.
                var fields = entry.Split(';').Select(field => field.Trim().Split(new[] { '=' }, 2)).Where(pair => pair.Length == 2).ToDictionary(pair => pair[0], pair => pair[1]);
                string trackUrl, rtpTime;
                uint timestamp;
                if (fields.TryGetValue("url", out trackUrl) && fields.TryGetValue("rtptime", out rtpTime) && uint.TryParse(rtpTime, NumberStyles.Integer, CultureInfo.InvariantCulture, out timestamp))
                {
                    // The url in RTP-Info may be absolute or relative. A track therefore matches
                    // by equal URL, by its URL ending with it, or by it ending in '/' plus the
                    // track's control.
                    var track = Tracks.FirstOrDefault(candidate => candidate.Url == trackUrl || candidate.Url.EndsWith(trackUrl, StringComparison.Ordinal) || trackUrl.EndsWith("/" + candidate.Control, StringComparison.Ordinal));
                    if (track != null)
                    {
                        track.PlayTimestamp = timestamp;
                    }
                }
            }
        }

        private void SendKeepAlive(string url)
        {
            // This runs on a timer thread, so every failure is caught and logged here instead of
            // leaving the callback.
            try
            {
                lock (syncRoot)
                {
                    if (!ended)
                    {
                        // Only the request is sent; no reply is read for it here.
                        Send("GET_PARAMETER", url);
                    }
                }
            }
            catch (Exception e)
            {
                configuration.Log.Debug("Could not send keep-alive: {0}", e.Message);
            }
        }

        private RtspReply Request(string method, string url, params string[] headers)
        {
            return RequestWithBody(method, url, null, headers);
        }

        private RtspReply RequestWithBody(string method, string url, string body, params string[] headers)
        {
            var expected = Send(method, url, body, headers);
            while (true)
            {
                // Replies whose CSeq is not the one just sent are read in full, body included, and
                // dropped, so the connection stays at a message boundary.
                var head = get.ReadHead();
                var reply = new RtspReply { Head = head, Body = get.ReadExactly(head.ContentLength) };
                if (head.Header("CSeq") != expected.ToString(CultureInfo.InvariantCulture))
                {
                    continue;
                }

                // A 401 is reported as a refused login; any other non-200 status ends Start with
                // the method, URL and status line.
                if (head.StatusCode == 401)
                {
                    throw new MediaException("The device refused the login for {0}: {1}", url, head.StatusLine);
                }

                if (head.StatusCode != 200)
                {
                    throw new MediaException("{0} {1} was answered {2}", method, url, head.StatusLine);
                }

                return reply;
            }
        }

        private int Send(string method, string url, string body = null, params string[] headers)
        {
            var request = new StringBuilder();
            // Interlocked keeps the number unique even when the keep-alive timer or EndStreaming
            // sends alongside other requests.
            var cseq = Interlocked.Increment(ref sequence);
            request.Append(method).Append(' ').Append(url).Append(" RTSP/1.0\r\n");
            request.Append("CSeq: ").Append(cseq).Append("\r\n");
            request.Append("User-Agent: ").Append(session.UserAgent).Append("\r\n");
            if (sessionId != null)
            {
                request.Append("Session: ").Append(sessionId).Append("\r\n");
            }

            // The configured extra headers follow the method-specific ones on every request,
            // TEARDOWN and keep-alive included.
            foreach (var header in headers.Concat(session.AdditionalHeaders))
            {
                request.Append(header).Append("\r\n");
            }

            if (body != null)
            {
                // Content-Length counts UTF-8 bytes, not characters, which matches the encoding
                // used when writing below.
                request.Append("Content-Length: ").Append(Encoding.UTF8.GetByteCount(body)).Append("\r\n");
            }

            request.Append("\r\n").Append(body);
            configuration.Log.Trace("RTSP request: {0}", request);
            // The whole request, head and body, is UTF-8 encoded and then base64 encoded, and the
            // base64 text is written as ASCII bytes.
            post.Write(Encoding.ASCII.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(request.ToString()))));
            return cseq;
        }

        private void Close()
        {
            // Either connection may still be null if Start failed or was ended early.
            get?.Dispose();
            post?.Dispose();
        }

        private sealed class RtspReply
        {
            public MessageHead Head { get; set; }

            public byte[] Body { get; set; }
        }
    }
}
