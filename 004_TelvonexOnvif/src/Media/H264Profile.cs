namespace Telvonex.Onvif.Media
{
    /// <summary>
    ///  H264 Profiles.
    /// </summary>
    public enum H264Profile
    {
        /// <summary>
        /// Baseline profile.
        /// </summary>
        Baseline,

        /// <summary>
        /// Main profile.
        /// </summary>
        Main,

        /// <summary>
        /// Extended profile.
        /// </summary>
        Extended,

        /// <summary>
        /// High profile.
        /// </summary>
        High
    }
}
