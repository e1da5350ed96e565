namespace Telvonex.Net.Discovery.Private.Protocol.Http
{
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Threading;

    internal interface IHttpRangeDiscoveryProtocol
    {
        /// <summary>Reports each device as it answers; ends when every address was asked.</summary>
        Task SearchAsync(HttpRangeSearchParameters rangeSearchParameters, IPartialResult<HttpDeviceResponse> partialResult, CancellationToken ct);
    }
}
