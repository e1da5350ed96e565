namespace Telvonex.Onvif.Devices
{
    /// <summary>
    /// Defines possible types for onvif device services.
    /// </summary>
    public enum ServiceType
    {
        /// <summary>
        /// Service kinds whose url GetServiceUrlAsync can return.
        /// </summary>
        Media,

        Analytics,

        Device,

        Events,

        Imaging,

        Ptz,
    }
}
