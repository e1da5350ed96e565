/*
 * Fixed file names; LocationsBuilder joins the report, device report and traffic capture names
 * onto each run's test instance directory.
 */
namespace AcsCtt.Core.Location
{
    internal static class LocationConstants
    {
        public static string OutputFolder => "AcsCttOutput";
        public static string ReportFile => "CompatibilityReport.xml";
        public static string DeviceReportFile => "DeviceReport.txt";
        public static string NetworkTrafficLogFile => "DeviceNetworkTraffic.pcap";
        public static string OutputLogFilePath => "Output";
    }
}
