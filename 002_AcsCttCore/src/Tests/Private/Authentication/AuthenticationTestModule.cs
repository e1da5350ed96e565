/*
 * Checks how a device answers requests made with credentials other than its configured ones, and
 * reports one combined result. RunAsync runs two probes in turn. The first sends a
 * device-information request with an empty user name and password. The second sends a scopes
 * request with a fixed wrong user name and password. Each probe uses a copy of the device with the
 * same address, port and interface id. A probe passes if the request succeeds or raises
 * UnauthorizedException. Both probes always run.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AcsCtt.Core.DeviceTester;
using Telvonex.Onvif;
using Telvonex.Onvif.Devices;
using Log = Telvonex.Core.Logging.Log;

namespace AcsCtt.Core.Tests.Private.Authentication
{
    internal class AuthenticationTestModule : ITestModule
    {
        /// <summary>
        /// Key of the single entry in the dictionary RunAsync returns; internal, so it is visible
        /// across the assembly.
        /// </summary>
        internal const string AuthenticationResponseTest = "AuthenticationResponse";
        private const string AuthenticationTestGroup = "Authentication";
        private readonly IOnvifDeviceService onvifDeviceService;

        public AuthenticationTestModule(IOnvifDeviceService onvifDeviceService)
        {
            this.onvifDeviceService = onvifDeviceService;
        }

        public async Task<TestModuleResult> RunAsync(TestParameters parameters, CancellationToken ct)
        {
            // The probes are awaited one after the other, not concurrently; any exception the
            // probes do not catch ends RunAsync without a result.
            Result anonymousTest = await TestAnonymousCredentialsAsync(parameters.Device, ct);
            Result invalidUsernameTest = await TestInvalidCredentialsAsync(parameters.Device, ct);

            // Either probe failing makes the whole entry Failed; the two outcomes are not reported
            // separately.
            Result authenticationResponse = anonymousTest == Result.Passed && invalidUsernameTest == Result.Passed
                ? Result.Passed
                : Result.Failed;

            var tests = new Dictionary<string, Result>
            {
                {AuthenticationResponseTest, authenticationResponse}
            };

            return new TestModuleResult(AuthenticationTestGroup, tests);
        }

        private async Task<Result> TestAnonymousCredentialsAsync(OnvifDevice device, CancellationToken ct)
        {
            // A new device object is built rather than changing the passed one, so the caller's
            // credentials stay as they were.
            OnvifDevice deviceWithAnonymousCredentials = new OnvifDevice(device.Address, device.Port, new NetworkCredential(string.Empty, string.Empty), device.InterfaceId);

            try
            {
                await this.onvifDeviceService.GetDeviceInformationAsync(deviceWithAnonymousCredentials, ct);
                Log.Info("Authentication response test passed, credentials accepted");
                return Result.Passed;
            }
            catch (UnauthorizedException)
            {
                Log.Info("Authentication response test passed");
                return Result.Passed;
            }
            catch (ConnectionException exception)
            {
                Log.Warn($"Authentication response test failed, connection error: {exception.Message}");
                return Result.Failed;
            }
            catch (OnvifException exception)
            {
                Log.Warn($"Authentication response test failed: {exception.Message}");
                return Result.Failed;
            }
        }

        private async Task<Result> TestInvalidCredentialsAsync(OnvifDevice device, CancellationToken ct)
        {
            OnvifDevice deviceWithInvalidCredentials = new OnvifDevice(
                device.Address,
                device.Port,
                new NetworkCredential("invalidusername", "invalidpassword"),
                device.InterfaceId);

            try
            {
                // Uses a scopes request here, unlike the device-information request of the
                // anonymous probe.
                await this.onvifDeviceService.GetScopesAsync(deviceWithInvalidCredentials, ct);
                Log.Info("Invalid credentials test passed, credentials accepted");
                return Result.Passed;
            }
            catch (UnauthorizedException)
            {
                Log.Info("Invalid credentials test passed");
                return Result.Passed;
            }
            catch (ConnectionException exception)
            {
                Log.Warn($"Invalid credentials test failed, connection error: {exception.Message}");
                return Result.Failed;
            }
            catch (OnvifException exception)
            {
                Log.Warn($"Invalid credentials test failed: {exception.Message}");
                return Result.Failed;
            }
        }
    }
}
