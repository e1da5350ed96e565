/*
 * A disposable SSDP client that is started and stopped and raises an event per device found.
 */
using System;

namespace Telvonex.Net.Ssdp.Private.Client
{
    internal interface ISsdpPassiveSearchClient : IDisposable
    {
        event EventHandler<SsdpDeviceNotifyEventArgs> DeviceFound;

        void StartSearch();

        void StopSearch();
    }
}
