/*
 * Holds the media service's optional profile limit, which is null when none was supplied.
 */
namespace Telvonex.Onvif.Media
{
    public class ServiceCapabilities
    {
        public ServiceCapabilities(int? maxNumberOfProfiles)
        {
            MaxNumberOfProfiles = maxNumberOfProfiles;
        }

        public int? MaxNumberOfProfiles { get; private set; }
    }
}
