namespace Telvonex.Net.Ssdp
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Tells which SSDP devices come and leave: by listening to their announcements (passive
    /// search) and by asking them (active search), with the description each one serves.
    /// </summary>
    public interface ISsdpDevicePresenceService : IDisposable
    {
        event EventHandler<DevicePresenceEventArgs> DeviceHello;

        event EventHandler<DevicePresenceEventArgs> DeviceBye;

        /// <summary>Starts listening to announcements; a second call does nothing.</summary>
        void StartPassiveSearch();

        /// <summary>Searches once, reporting each device that answers; ends when the answers may no longer come.</summary>
        Task StartActiveSearchAsync(IProgress<DevicePresenceEventArgs> progress, CancellationToken ct);
    }
}
