/*
 * Exposes a single NetworkChanged event that carries plain EventArgs.
 */
namespace Telvonex.Net
{
    using System;

    public interface INetworkChange
    {
        event EventHandler<EventArgs> NetworkChanged;
    }
}
