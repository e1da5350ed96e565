/*
 * Writes the run's results as an XML file at the report path. A CompatibilityReport root holds the
 * tool details, every public property of the device information, and one element per test module
 * with one child per test and its result. The document is built in memory, then saved as UTF-8 on
 * a thread-pool task, replacing any earlier file. Security and I/O errors while writing are
 * rethrown as OutputException; other exceptions propagate unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Telvonex.Core.Contracts;
using AcsCtt.Core.InformationCollection;
using AcsCtt.Core.Location;
using AcsCtt.Core.Tests;

namespace AcsCtt.Core.Output.Private
{
    internal class CompatibilityReportOutput : IOutput
    {
        public async Task ExecuteAsync(Locations locations, ReportInformation reportInformation, DeviceInformation deviceInformation, IReadOnlyList<TestModuleResult> testModuleResults, CancellationToken ct)
        {
            Parameter.RequiresNotNull(reportInformation, nameof(reportInformation));
            Parameter.RequiresNotNull(deviceInformation, nameof(deviceInformation));
            Parameter.RequiresNotNull(testModuleResults, nameof(testModuleResults));

            // Cancellation is checked only here and when the save task is queued; a save that is
            // already running is not interrupted.
            ct.ThrowIfCancellationRequested();

            try
            {
                await WriteXmlOutputAsync(locations.ReportFilePath, reportInformation, deviceInformation, testModuleResults, ct);
            }
            catch (SecurityException sex)
            {
                throw new OutputException("Permission denied", sex);
            }
            catch (IOException iex)
            {
                // This also covers a missing test instance directory, because
                // DirectoryNotFoundException is an IOException.
                throw new OutputException("Failed to generate XML report file", iex);
            }
        }

        private static async Task WriteXmlOutputAsync(string reportFilePath, ReportInformation reportInformation, DeviceInformation deviceInformation, IReadOnlyList<TestModuleResult> testResults, CancellationToken ct)
        {
            XElement report = new XElement("CompatibilityReport", GetToolInformationElement(reportInformation),
                GetDeviceInformationElement(deviceInformation), GetTestResultElement(testResults));

            await WriteXmlToFileAsync(new XDocument(report), reportFilePath, ct);
        }

        private static async Task WriteXmlToFileAsync(XDocument xml, string reportFilePath, CancellationToken ct)
        {
            await Task.Run(() =>
            {
                using (FileStream fileStream = new FileStream(reportFilePath, FileMode.Create))
                {
                    // Encoding.UTF8 writes a byte order mark at the start of the file.
                    using (TextWriter textWriter = new StreamWriter(fileStream, Encoding.UTF8))
                    {
                        xml.Save(textWriter);
                    }
                }
            }, ct);
        }

        private static XElement GetToolInformationElement(ReportInformation reportInformation)
        {
            return new XElement("ToolInformation",
                   new XElement("ToolName", reportInformation.ToolName),
                   new XElement("ToolVersion", reportInformation.ToolVersion),
                   new XElement("ToolGeneratedId", reportInformation.ToolGeneratedId.ToString()),
                   new XElement("ReportGeneratedTime", new XAttribute("Kind", "UTC"), reportInformation.ReportGeneratedTime.ToString("s", CultureInfo.InvariantCulture)));
        }

        private static XElement GetDeviceInformationElement(DeviceInformation deviceInformation)
        {
            // Uses the runtime type, so the element is named after that type and a derived type's
            // extra properties appear too. Null values become empty elements, and the property
            // order is whatever reflection returns.
            Type type = deviceInformation.GetType();
            XElement element = new XElement(type.Name);

            foreach (PropertyInfo property in type.GetProperties())
            {
                object value = property.GetValue(deviceInformation);
                element.Add(new XElement(property.Name, value));
            }

            return element;
        }

        private static XElement GetTestResultElement(IReadOnlyList<TestModuleResult> testResults)
        {
            XElement testResultsElement = new XElement("TestResults");

            foreach (TestModuleResult testModuleResult in testResults)
            {
                // Module names and test keys become XML element names. A name that is not a valid
                // XML name, such as one containing a space, makes XElement throw XmlException,
                // which is not wrapped as OutputException.
                XElement testModuleElement = new XElement(testModuleResult.Module);

                foreach (KeyValuePair<string, Result> test in testModuleResult.Tests)
                {
                    testModuleElement.Add(new XElement(test.Key, test.Value.ToString()));
                }

                testResultsElement.Add(testModuleElement);
            }

            return testResultsElement;
        }
    }
}
