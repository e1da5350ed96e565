namespace Telvonex.Onvif.Devices
{
    /// <summary>
    /// Hold information about the capabilities of an Onvif camera
    /// </summary>
    public class CapabilitiesInformation
    {
        /// <summary>
        /// The capabilities are kept as text only, not parsed.
        /// </summary>
        public CapabilitiesInformation(string capabilitiesAsText)
        {
            CapabilitiesAsText = capabilitiesAsText;
        }

        public string CapabilitiesAsText { get; }
    }
}
