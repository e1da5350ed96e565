/*
 * One field name and value read from the report's device information section.
 */
namespace AcsCompatibilityTestTool.Wizard
{
    public class DeviceInformation
    {
        public DeviceInformation(string fieldName, string value)
        {
            FieldName = fieldName;
            Value = value;
        }

        public string FieldName { get; }
        public string Value { get; }
    }
}
