/*
 * Shared helpers for the Telvonex.Net tests. NetContainer builds the dependency container, with
 * discovery defaults supplied by Defaults. StandIn runs the camera executable under mono until it
 * reports that it is listening, and kills it on dispose. NetworkNamespace starts one test again
 * inside a private Linux network namespace and checks the result of that run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CA.Core.ApplicationSettings;
using Telvonex.DependencyInjection;
using Xunit;

namespace Tests.Net
{
    /// <summary>
    /// The container as a caller of Telvonex.Net builds it, with the given discovery defaults.
    /// </summary>
    internal static class NetContainer
    {
        public static IServiceResolver Build(IServerDefaultValues defaults = null)
        {
            // Registers the admin settings globally before building the container; this runs again
            // on every call to Build.
            SettingsService.Register<IServerAdminSettings>(new AdminSettings());
            var builder = new ContainerBuilder();
            builder.RegisterAllTypesInAssemblies("Telvonex.Net", "CA.Core", "Telvonex.Onvif");
            if (defaults != null)
            {
                // Only a non-null defaults object is registered, so Build() without arguments adds
                // no IServerDefaultValues.
                builder.RegisterProvider(() => defaults);
            }

            return builder.Build();
        }

        private sealed class AdminSettings : IServerAdminSettings
        {
            public int? GetBonjourPort() => null;
        }
    }

    internal sealed class Defaults : IServerDefaultValues
    {
        public bool DefaultUseBonjourDiscovery { get; set; }

        public bool DefaultUseSsdpDiscovery { get; set; }

        public bool DefaultUseWebServicesDiscovery { get; set; }

        public bool DefaultDiscoverTelvonexOnvifCameras { get; set; }

        /// <summary>
        /// Every flag starts false, so a test turns on only the discovery protocol it needs. The
        /// Bonjour port starts at 5353.
        /// </summary>
        public int DefaultBonjourPort { get; set; } = 5353;
    }

    /// <summary>
    /// The camera stand-in, started on a loopback address and killed on dispose.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        private readonly Process process;

        public StandIn(string address, int port, string user, string password, params string[] options)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CameraStandIn.exe");
            // Only the executable path is quoted; the address, port, credentials and options are
            // passed as separate words.
            var arguments = string.Join(" ", new[] { "\"" + exe + "\"", address, port.ToString(), user, password }.Concat(options));
            process = Process.Start(new ProcessStartInfo("mono", arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            string line;
            // Reads standard output until a line contains "listening". If the stream ends first,
            // line is null and the assertion below fails the test.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("listening"))
            {
            }

            Assert.True(line != null, "The camera stand-in did not start.");
        }

        public void Dispose()
        {
            // Kills the process, then waits for it to exit before releasing it, so the port is
            // free for the next StandIn.
            process.Kill();
            process.WaitForExit();
            process.Dispose();
        }
    }

    /// <summary>
    /// Runs a test again in a network namespace of its own, whose only interface is lo with a
    /// route for multicast, so that multicast stays on this machine.
    /// </summary>
    internal static class NetworkNamespace
    {
        private const string InsideVariable = "TESTS_NET_NAMESPACE";

        /// <summary>
        /// The variable is set only on the child process that RunInside starts, so it tells the
        /// child run from the outer one.
        /// </summary>
        public static bool IsInside => Environment.GetEnvironmentVariable(InsideVariable) == "1";

        public static UnicastIPAddressInformation Loopback(out string interfaceId)
        {
            var lo = NetworkInterface.GetAllNetworkInterfaces().First(i => i.NetworkInterfaceType == NetworkInterfaceType.Loopback);
            interfaceId = lo.Id;
            // Picks the first loopback interface and its first IPv4 address; First throws if there
            // is none.
            return lo.GetIPProperties().UnicastAddresses.First(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
        }

        public static void RunInside(Type testClass, string method)
        {
            // The first command-line argument is the test runner executable, which the child run
            // starts again under mono.
            var runner = Path.GetFullPath(Environment.GetCommandLineArgs()[0]);
            var tests = new Uri(testClass.Assembly.CodeBase).LocalPath;
            var script = "ip link set lo up && ip route add 224.0.0.0/4 dev lo && exec mono '" + runner + "' '" + tests + "' -method '" + testClass.FullName + "." + method + "' -parallel none";
            var start = new ProcessStartInfo("unshare", "--net sh -c \"" + script + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables[InsideVariable] = "1";
            using (var process = Process.Start(start))
            {
                // Standard error is read asynchronously while standard output is read to its end,
                // so neither pipe can fill and block the child.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Passes only if the child exits with 0, its runner output reports one test in
                // total, and that test did not fail. Otherwise the message holds both output
                // streams.
                Assert.True(process.ExitCode == 0 && output.Contains("Total: 1,") && output.Contains("Failed: 0"), output + error.Result);
            }
        }
    }
}
