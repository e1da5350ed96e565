/*
 * Creates a filter thread that streams a device profile into an output filter, using a user agent
 * name and an optional careless mode, then runs it with a maximum time to stream.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.MediaStreaming;
using Telvonex.Onvif;
using Telvonex.Onvif.Media;

namespace AcsCtt.Core.Tests.Private.Streaming.Private.FilterChain
{
    internal interface IFilterThreadService
    {
        Task<IFilterThread> CreateFilterThreadAsync(OnvifDevice device, ProfileId profileId, string userAgentName, IMediaFrameWriteFilter outputFilter, bool useCarelessMode, CancellationToken ct);
        Task ExecuteAsync(IFilterThread filterThread, TimeSpan maxTimeToStream);
    }
}
