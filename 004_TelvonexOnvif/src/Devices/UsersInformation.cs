/*
 * Wraps users information as one text string, read-only after construction.
 */
namespace Telvonex.Onvif.Devices
{
    public class UsersInformation
    {
        public UsersInformation(string usersAsText)
        {
            UsersAsText = usersAsText;
        }

        public string UsersAsText { get; }
    }
}
