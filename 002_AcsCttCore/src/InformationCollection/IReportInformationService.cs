/*
 * Supplies the report information that InitializeAsync takes up for each new run.
 */
using AcsCtt.Core.Output;

namespace AcsCtt.Core.InformationCollection
{
    internal interface IReportInformationService
    {
        ReportInformation GetReportInformation();
    }
}
