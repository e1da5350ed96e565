using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Telvonex.DependencyInjection;
using Telvonex.UI.Mvvm.ConcurrentObservableCollection;

namespace Tests.Engine
{
    /// <summary>
    /// The container as App.OnStartup builds it, for the assemblies of its list that exist here.
    /// </summary>
    internal static class EngineContainer
    {
        public static IServiceResolver Build()
        {
            // xunit runs the tests in an AppDomain without an entry assembly, by which the report
            // names the program. Running a program's Main sets it: the stand-in's ends at once
            // when it is given no arguments.
            if (Assembly.GetEntryAssembly() == null)
            {
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CameraStandIn.exe"));
            }

            var builder = new ContainerBuilder();
            builder.ExcludedTypes(typeof(IConcurrentObservableCollection<>), typeof(ConcurrentObservableCollection<>));
            builder.RegisterAllTypesInAssemblies(
                "Telvonex.Net",
                "Telvonex.UI",
                "Telvonex.Themes",
                "AcsCompatibilityTestTool",
                "Telvonex.Onvif",
                "Server",
                "AcsCtt.Core");
            return builder.Build();
        }
    }

    /// <summary>
    /// Port 80 of a loopback address that accepts connections and never answers.
    /// </summary>
    internal sealed class SilentDevice : IDisposable
    {
        private readonly TcpListener listener;

        public SilentDevice(string address)
        {
            listener = new TcpListener(IPAddress.Parse(address), 80);
            listener.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
