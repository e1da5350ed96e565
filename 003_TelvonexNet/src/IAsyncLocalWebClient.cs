namespace Telvonex.Net
{
    using System;
    using System.Net;
    using System.Threading.Tasks;

    /// <summary>
    /// Interface for clients that support downloading from asynchronously to a specific local endpoint
    /// </summary>
    internal interface IAsyncLocalWebClient
    {
        /// <summary>
        /// Downloads the resource as remote string in an asynchronous operation
        /// </summary>
        /// <param name="address">URI to the resource to download</param>
        /// <param name="localEndpoint">The local endpoint to be used for the operation</param>
        /// <returns>A string containing the downloaded resource, or null if the download failed for whatever reason</returns>
        Task<string> DownloadStringTaskAsync(Uri address, IPEndPoint localEndpoint);
    }
}
