/*
 * Streams from a device using a prepared media profile and the test parameters, returning a
 * streaming result; the token can cancel the stream.
 */
using System.Threading;
using System.Threading.Tasks;
using AcsCtt.Core.DeviceTester;
using AcsCtt.Core.Tests.Private.Streaming.MediaProfile;
using AcsCtt.Core.Tests.Private.Streaming.Private;
using Telvonex.Onvif;

namespace AcsCtt.Core.Tests.Private.Streaming
{
    internal interface IStreamingService
    {
        Task<StreamingResult> RunStreamAsync(TestParameters parameters,
            MediaProfileInfo mediaProfileInfo,
            CancellationToken ct);
    }
}
