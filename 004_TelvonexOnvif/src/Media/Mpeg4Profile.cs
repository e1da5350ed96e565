namespace Telvonex.Onvif.Media
{
    /// <summary>
    /// MPEG-4 profile defines the use of MPEG-4 encoding.
    /// </summary>
    public enum Mpeg4Profile
    {
        /// <summary>
        /// Simple Profile
        /// </summary>
        SimpleProfile,

        /// <summary>
        /// Advanced Simple Profile
        /// </summary>
        AdvancedSimpleProfile
    }
}
