/*
 * Wraps a device system log as one text string, fixed at construction.
 */
namespace Telvonex.Onvif.Devices
{
    public class SystemLogInformation
    {
        public SystemLogInformation(string logAsText)
        {
            LogAsText = logAsText;
        }

        public string LogAsText { get; }
    }
}
