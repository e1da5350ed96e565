/*
 * Starts and stops listening for SSDP searches and answering them; disposable.
 */
using System;

namespace Telvonex.Net.Ssdp.Private.Server
{
    internal interface ISsdpSearchPacketResponder : IDisposable
    {
        void StartListenAndRespond();

        void StopListenAndRespond();
    }
}
