namespace Telvonex.Onvif.Devices
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Exposes methods related to discovering service urls.
    /// </summary>
    public interface IOnvifUrlService
    {
        /// <summary>
        /// Returns a service url of a device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="service">Service type.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task{Uri}"/> task.
        /// </returns>
        Task<Uri> GetServiceUrlAsync(OnvifDevice device, ServiceType service, CancellationToken ct);

        /// <summary>
        /// Clears urls caching.
        /// </summary>
        void ClearUrlCache();
    }
}
