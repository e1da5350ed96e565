/*
 * A disposable SSDP client that runs one search and raises an event for each device found.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.Net.Ssdp.Private.Client
{
    internal interface ISsdpActiveSearchClient : IDisposable
    {
        event EventHandler<SsdpDeviceNotifyEventArgs> DeviceFound;

        Task SearchAsync(CancellationToken ct);
    }
}
