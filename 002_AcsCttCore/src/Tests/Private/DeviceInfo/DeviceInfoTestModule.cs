/*
 * Checks that a device reports a non-blank MAC address and that its network setting can be read,
 * as two entries of one result group. RunAsync fetches the device information and then the network
 * setting. Each fetch goes through a wrapper that logs an OnvifException and returns null, so a
 * failed read becomes a Failed entry rather than an error. The second read happens even when the
 * first failed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AcsCtt.Core.DeviceTester;
using AcsCtt.Core.InformationCollection;
using Telvonex.Onvif;
using Server.DeviceHandling.NetworkSettings;
using Server.DeviceHandling.NetworkSettings.Private;

namespace AcsCtt.Core.Tests.Private.DeviceInfo
{
    internal class DeviceInfoTestModule : ITestModule
    {
        private readonly IDeviceInformationService deviceInformationService;
        private readonly IOnvifNetworkSettingRetriever onvifNetworkSettingRetriever;
        internal const string MacAddressTest = "MacAddress";
        internal const string NetworkSettingTest = "NetworkSetting";

        private const String DeviceInformationTestGroup = "DeviceInformation";

        public DeviceInfoTestModule(IDeviceInformationService deviceInformationService, IOnvifNetworkSettingRetriever onvifNetworkSettingRetriever)
        {
            this.deviceInformationService = deviceInformationService;
            this.onvifNetworkSettingRetriever = onvifNetworkSettingRetriever;
        }

        public async Task<TestModuleResult> RunAsync(TestParameters parameters, CancellationToken ct)
        {
            // Both entries start as Failed, so each stays failed unless its check below succeeds.
            var tests = new Dictionary<string, Result>
            {
                { MacAddressTest, Result.Failed },
                { NetworkSettingTest, Result.Failed }
            };

            var deviceInformation = await GetDeviceInformationAsync(parameters.Device, ct);

            // VerifyMacAddress accepts a null argument, which is what an OnvifException during the
            // read leaves here.
            tests[MacAddressTest] = VerifyMacAddress(deviceInformation);

            NetworkSetting networkSetting = await GetNetworkSettingAsync(parameters.Device, ct);
            // Only null is checked; no field of the setting is inspected.
            if (networkSetting != null)
            {
                tests[NetworkSettingTest] = Result.Passed;
            }

            return new TestModuleResult(DeviceInformationTestGroup, tests);
        }

        private async Task<DeviceInformation> GetDeviceInformationAsync(OnvifDevice device, CancellationToken ct)
        {
            try
            {
                return await this.deviceInformationService.GetAsync(device, ct);
            }
            catch (OnvifException exception)
            {
                Telvonex.Core.Logging.Log.Warn(exception);
                return null;
            }
        }

        private async Task<NetworkSetting> GetNetworkSettingAsync(OnvifDevice device, CancellationToken ct)
        {
            try
            {
                return await this.onvifNetworkSettingRetriever.GetNetworkSettingAsync(device, ct);
            }
            catch (OnvifException exception)
            {
                Telvonex.Core.Logging.Log.Warn(exception);
                return null;
            }
        }

        private static Result VerifyMacAddress(DeviceInformation deviceInformation)
        {
            // The null-conditional covers a missing information object; null, empty and
            // whitespace-only addresses such as "  " all fail.
            if (string.IsNullOrWhiteSpace(deviceInformation?.MacAddress))
            {
                return Result.Failed;
            }

            return Result.Passed;
        }
    }
}
