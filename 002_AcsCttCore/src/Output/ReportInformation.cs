/*
 * Identifies a generated report by tool name, version, per-run id and generation time; the id and
 * time are also written into the XML report's ToolInformation.
 */
using System;

namespace AcsCtt.Core.Output
{
    public class ReportInformation
    {
        public DateTime ReportGeneratedTime { get; }
        public string ToolVersion { get; }
        public string ToolName { get; }
        public Guid ToolGeneratedId { get; }

        public ReportInformation(DateTime reportGeneratedTime, string toolVersion, string toolName, Guid toolGeneratedId)
        {
            ReportGeneratedTime = reportGeneratedTime;
            ToolVersion = toolVersion;
            ToolName = toolName;
            ToolGeneratedId = toolGeneratedId;
        }

        public override string ToString()
        {
            // The time uses the current culture's default format, unlike the invariant format used
            // in the XML report.
            return string.Format("CTT version: {0}, Report information ID: {1}, ", ToolVersion, ToolGeneratedId) +
                   string.Format("Time: {0}", ReportGeneratedTime);
        }
    }
}
