namespace Telvonex.Net.Web
{
    using System;

    /// <summary>
    /// Serves fixed pages over HTTP.
    /// </summary>
    public interface ISimpleWebServer : IDisposable
    {
        /// <summary>
        /// Serves the content at the path ("/rootdesc1.xml"), in place of what was there.
        /// </summary>
        void AddOrUpdatePage(string path, string content);

        void Start();

        void Stop();
    }
}
