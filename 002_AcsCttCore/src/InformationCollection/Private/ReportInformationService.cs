/*
 * Builds report metadata on each call: the current UTC time, the version of the assembly holding
 * this code, the entry application's name and a fresh GUID.
 */
using System;
using System.Reflection;
using AcsCtt.Core.Output;

namespace AcsCtt.Core.InformationCollection.Private
{
    class ReportInformationService : IReportInformationService
    {
        public ReportInformation GetReportInformation()
        {
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            string applicationName = Assembly.GetEntryAssembly().GetName().Name;
            return new ReportInformation(DateTime.UtcNow, version, applicationName, Guid.NewGuid());
        }
    }
}
