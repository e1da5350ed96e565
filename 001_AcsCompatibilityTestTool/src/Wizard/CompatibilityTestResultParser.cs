/*
 * Turns a compatibility report XML document into a CompatibilityReport. Each direct child of the
 * DeviceInformation element becomes a name/value pair. Each step under each group in TestResults
 * becomes a TestResult with readable group and step names and a Result enum value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Telvonex.Core.Contracts;

namespace AcsCompatibilityTestTool.Wizard
{
    internal class CompatibilityTestResultParser
    {
        private const string AudioTest = "Audio";
        private const string AuthenticationResponseString = "AuthenticationResponse";
        private const string AuthenticationTestGroup = "Authentication";
        private const string DeviceInformationTestGroup = "DeviceInformation";
        private const string MacAddressString = "MacAddress";
        private const string NetworkSettingTest = "NetworkSetting";
        private const string H264String ="H264";
        private const string MjpegString = "Mjpeg";
        private const string Mpeg4String = "Mpeg4";
        private const string StreamingTestGroup = "Streaming";

        /// <summary>
        /// Returns null only when the root element is missing. The DeviceInformation and
        /// TestResults children are expected to be present, because they are used without a check.
        /// </summary>
        public CompatibilityReport Parse(XDocument xml)
        {
            var root = xml.Element("CompatibilityReport");
            if (root == null)
            {
                return null;
            }

            var deviceInformationElement = root.Element(DeviceInformationTestGroup);
            var testResultsElement = root.Element("TestResults");

            var deviceInformation = ParseDeviceInfo(deviceInformationElement);
            var testResults = ParseTestResults(testResultsElement);
            return new CompatibilityReport(deviceInformation, testResults);
        }

        private static IReadOnlyList<DeviceInformation> ParseDeviceInfo(XElement deviceInfoElement)
        {
            // Every child element becomes one entry, using its local name and its text. For
            // example, an element named Model with text X gives the pair ("Model", "X").
            return deviceInfoElement.Elements().Select(element => new DeviceInformation(element.Name.LocalName, (string) element)).ToList();
        }

        private static IReadOnlyList<TestResult> ParseTestResults(XElement testResultsElement)
        {
            var results = new List<TestResult>();
            // The data is two levels deep. A Streaming group holding an H264 step gives
            // ("Streaming", "H.264", its parsed result).
            foreach (var testGroupElement in testResultsElement.Elements())
            {
                foreach (var testStepElement in testGroupElement.Elements())
                {
                    results.Add(new TestResult(Translate(testGroupElement.Name.LocalName), Translate(testStepElement.Name.LocalName), ParseResult(testStepElement)));
                }
            }
            return results;
        }

        private static Result ParseResult(XElement testStepElement)
        {
            // The element text must exactly match a Result member name, since the parse is
            // case-sensitive. Any other text makes Enum.Parse throw.
            return (Result) Enum.Parse(typeof (Result), (string) testStepElement);
        }

        private static string Translate(string xmlText)
        {
            // Group and step names share one table. DeviceInformation turns into a description of
            // the communication step, and the codec names become their usual spellings.
            switch (xmlText)
            {
                case AudioTest: return AudioTest;
                case AuthenticationResponseString: return "Authentication response";
                case AuthenticationTestGroup: return AuthenticationTestGroup;
                case DeviceInformationTestGroup: return "Communicating to Northwind Camera Station";
                case MacAddressString: return "Retrieving MAC address";
                case NetworkSettingTest: return "Retrieving network settings";
                case H264String: return "H.264";
                case MjpegString: return "MJPEG";
                case Mpeg4String: return "MPEG-4";
                case StreamingTestGroup: return StreamingTestGroup;
                // An element name that is not in the table throws, which stops the whole Parse.
                default: throw Asserter.FailException("No translation found for test {0}, please add it to the list", xmlText);
            }
        }
    }
}
