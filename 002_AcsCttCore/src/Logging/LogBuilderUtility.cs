/*
 * Formats values for log text: any object as indented JSON through Json.NET, and a bool as Yes or
 * No.
 */
using Newtonsoft.Json;

namespace AcsCtt.Core.Logging
{
    public static class LogBuilderUtility
    {
        public static string BuildLog(object obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.Indented);
        }

        public static string ToYesOrNoString(bool boolean)
        {
            return boolean ? "Yes" : "No";
        }
    }
}
