/*
 * Holds the device address, credentials and result path that the wizard pages write into and read
 * from, all of them settable after construction.
 */
namespace AcsCompatibilityTestTool.Wizard
{
    public class CttWizardState
    {
        public CttWizardState(string deviceAdress, string user, string password, string path)
        {
            DeviceAdress = deviceAdress;
            User = user;
            Password = password;
            TestResultPath = path;
        }

        public string DeviceAdress { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string TestResultPath { get; set; }
    }
}
