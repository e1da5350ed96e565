/*
 * Holds support information as a single text string, set once by the constructor and read-only
 * afterwards.
 */
namespace Telvonex.Onvif.Devices
{
    public class SystemSupportInformation
    {
        public SystemSupportInformation(string supportInformationAsText)
        {
            SupportInformationAsText = supportInformationAsText;
        }

        public string SupportInformationAsText { get; }
    }
}
