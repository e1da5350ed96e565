/*
 * Keeps a concurrent, case-insensitive map from request path to XML text and serves it through an
 * HttpListener on one port. Pages can be added or replaced at any time, before or after Start.
 * Start opens the listener and starts a loop that answers one request at a time, either from the
 * map or with a 404. Stop closes the listener, and that ends the loop.
 */
namespace Telvonex.Net.Web
{
    using System;
    using System.Collections.Concurrent;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;
    using Telvonex.Core.Logging;

    /// <summary>
    /// Serves its pages as XML on every address of the port, over HttpListener.
    /// </summary>
    internal class SimpleWebServer : ISimpleWebServer
    {
        private readonly int port;
        /// <summary>
        /// Case-insensitive, so a request for "/RootDesc1.xml" finds a page stored as
        /// "/rootdesc1.xml".
        /// </summary>
        private readonly ConcurrentDictionary<string, string> pages = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private HttpListener listener;

        public SimpleWebServer(int port)
        {
            this.port = port;
        }

        public void AddOrUpdatePage(string path, string content)
        {
            pages[path] = content;
        }

        public void Start()
        {
            listener = new HttpListener();
            // The "+" host matches any host name a request carries on this port.
            listener.Prefixes.Add("http://+:" + port + "/");
            listener.Start();
            // The task is not awaited, so Start returns as soon as listening begins. The loop
            // holds its own listener reference, so Stop nulling the field does not affect it.
            ServeAsync(listener).FailOnFaulted();
        }

        public void Stop()
        {
            // Closing makes the pending GetContextAsync throw, and ServeAsync returns through its
            // catch.
            listener?.Close();
            listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task ServeAsync(HttpListener httpListener)
        {
            while (httpListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await httpListener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    // Stop closed the listener.
                    return;
                }

                // Respond runs inline, so the next request is not taken until this one is written.
                // A client that drops mid-write is only logged, and the loop continues.
                try
                {
                    Respond(context);
                }
                catch (Exception e) when (e is HttpListenerException || e is System.IO.IOException)
                {
                    Log.Debug("Response not sent: {0}", e.Message);
                }
            }
        }

        private void Respond(HttpListenerContext context)
        {
            string content;
            var response = context.Response;
            if (pages.TryGetValue(context.Request.Url.AbsolutePath, out content))
            {
                var body = Encoding.UTF8.GetBytes(content);
                response.ContentType = "text/xml; charset=\"utf-8\"";
                // The length is counted in bytes, not characters: "<a>é</a>" is 8 characters but 9
                // UTF-8 bytes.
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            else
            {
                Log.Debug("No page at {0}", context.Request.Url.AbsolutePath);
                response.StatusCode = 404;
            }

            // Closing the response sends either the body or the bare 404, and releases the
            // connection on both paths.
            response.Close();
        }
    }
}
