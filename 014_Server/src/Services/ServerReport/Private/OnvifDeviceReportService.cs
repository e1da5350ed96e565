/*
 * Builds a plain-text report on a device by asking it a fixed series of ONVIF questions one after
 * another. Each answer becomes a titled section below a header line. AppendSectionAsync runs one
 * question: a response fault from the device becomes a "Not available" line in that section. Any
 * other ONVIF error ends the whole report as a DeviceServerReportException, and the sections
 * already built are dropped. Network data is written as indented JSON; the other answers are
 * written as the text the service gives.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CA.Core.Text;
using Newtonsoft.Json;
using Telvonex.Core.Logging;
using Telvonex.Onvif;
using Telvonex.Onvif.Devices;

namespace Server.Services.ServerReport.Private
{
    internal class OnvifDeviceReportService : IOnvifDeviceReportService
    {
        private readonly IOnvifDeviceService deviceService;

        public OnvifDeviceReportService(IOnvifDeviceService deviceService)
        {
            this.deviceService = deviceService;
        }

        public async Task<string> GenerateDeviceReportAsync(OnvifDevice device, CancellationToken ct)
        {
            Log.Info("Generating device report for {0}", device);
            var report = new StringBuilder();
            // The generation time is taken in UTC and written with the "u" format, which is the
            // date and time followed by Z.
            report.AppendLine(Format.Text("Device report for {0}, generated {1:u}", device, DateTime.UtcNow));

            try
            {
                // One section per question, in this order; each holds the device's answer as text.
                await AppendSectionAsync(report, "Device information", async () =>
                {
                    var information = await deviceService.GetDeviceInformationAsync(device, ct);
                    return Format.Text(
                        "Manufacturer: {0}\nModel: {1}\nFirmware version: {2}\nSerial number: {3}\nHardware id: {4}",
                        information.Manufacturer,
                        information.Model,
                        information.FirmwareVersion,
                        information.SerialNumber,
                        information.HardwareId);
                });
                // Scopes are listed one per line.
                await AppendSectionAsync(report, "Scopes", async () => string.Join("\n", await deviceService.GetScopesAsync(device, ct)));
                await AppendSectionAsync(report, "Capabilities", async () => (await deviceService.GetCapabilitiesInformationAsync(device, ct)).CapabilitiesAsText);
                await AppendSectionAsync(report, "Network interfaces", async () => ToJson((await deviceService.GetNetworkInterfacesAsync(device, ct)).NetworkInterfaces));
                await AppendSectionAsync(report, "Network default gateway", async () => ToJson(await deviceService.GetNetworkDefaultGatewayAsync(device, ct)));
                await AppendSectionAsync(report, "Network protocols", async () => (await deviceService.GetNetworkProtocolsAsync(device, ct)).NetworkProtocolsAsText);
                await AppendSectionAsync(report, "Users", async () => (await deviceService.GetUsersAsync(device, ct)).UsersAsText);
                await AppendSectionAsync(report, "System support information", async () => (await deviceService.GetSystemSupportInformationAsync(device, ct)).SupportInformationAsText);
                await AppendSectionAsync(report, "System log", async () => (await deviceService.GetSystemLogAsync(device, ct)).LogAsText);
            }
            catch (OnvifException exception)
            {
                // The device's message is repeated in the report exception's text, and the ONVIF
                // exception is kept as the inner exception.
                throw new DeviceServerReportException(Format.Text("Failed to generate the device report for {0}: {1}", device, exception.Message), exception);
            }

            return report.ToString();
        }

        /// <summary>
        /// A fault the device answers with (e.g. an operation it does not support) is written into
        /// the section; any other ONVIF error ends the report.
        /// </summary>
        private static async Task AppendSectionAsync(StringBuilder report, string title, Func<Task<string>> getContent)
        {
            string content;
            try
            {
                // Exceptions of any type other than OnvifResponseException pass out of here
                // unchanged.
                content = await getContent();
            }
            catch (OnvifResponseException exception)
            {
                content = "Not available: " + exception.Message;
            }

            // Each section is a blank line, then a "== title ==" line, then the content, which may
            // span several lines.
            report.AppendLine();
            report.AppendLine("== " + title + " ==");
            report.AppendLine(content);
        }

        private static string ToJson(object value)
        {
            // Serializes the object's public members with Json.NET, indented; a null value becomes
            // the text null.
            return JsonConvert.SerializeObject(value, Formatting.Indented);
        }
    }
}
