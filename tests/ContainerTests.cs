/*
 * Builds the container with the app's exclusions and assembly list and checks three resolution
 * rules. Internal implementations are found and their constructor arguments built, including open
 * generic types closed on request. A single-instance registration returns the same object each
 * time while others return new ones, and resolving IEnumerable of an interface yields every
 * implementation in the assembly's type order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telvonex.DependencyInjection;
using Telvonex.Onvif.Devices;
using Telvonex.Onvif.Media;
using Telvonex.UI.Mvvm.ConcurrentObservableCollection;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The container as App.OnStartup builds it (of the assemblies it names, Telvonex.Themes is
    /// not there and is skipped).
    /// </summary>
    public class ContainerTests
    {
        private static IServiceResolver BuildAsTheApplication()
        {
            var builder = new ContainerBuilder();
            // The two collection types are kept out of the assembly scan.
            builder.ExcludedTypes(typeof(IConcurrentObservableCollection<>), typeof(ConcurrentObservableCollection<>));
            builder.RegisterAllTypesInAssemblies("Telvonex.Net", "Telvonex.UI", "Telvonex.Themes", "AcsCompatibilityTestTool", "Telvonex.Onvif", "Server", "AcsCtt.Core");
            return builder.Build();
        }

        [Fact]
        public void InternalClassesAreBuiltByConstructorInjection_WithOpenGenericsClosedOnDemand()
        {
            var resolver = BuildAsTheApplication();

            // OnvifMediaService (internal) takes IOnvifService<Media>, built from the open OnvifService<T>.
            Assert.Equal("OnvifMediaService", resolver.Resolve<IOnvifMediaService>().GetType().Name);
            // The interface is internal, so it is fetched by name; the true argument makes a
            // missing type throw.
            var openService = typeof(IOnvifMediaService).Assembly.GetType("Telvonex.Onvif.Common.ServiceCommunication.IOnvifService`1", true);
            // Closes it over PTZ, a type argument other than the Media one the media service uses,
            // so the result must come from closing the open registration on demand.
            var closedService = openService.MakeGenericType(typeof(Telvonex.Onvif.Api.PtzServices.PTZ));
            // Resolve is generic, so a type built at run time can only be passed through
            // MakeGenericMethod.
            var resolve = typeof(IServiceResolver).GetMethod(nameof(IServiceResolver.Resolve)).MakeGenericMethod(closedService);
            var instance = resolve.Invoke(resolver, null);
            Assert.Equal("OnvifService`1", instance.GetType().Name);
            Assert.Equal(typeof(Telvonex.Onvif.Api.PtzServices.PTZ), instance.GetType().GetGenericArguments().Single());
        }

        [Fact]
        public void SingleInstanceClassIsCreatedOnce_OthersPerResolve()
        {
            var resolver = BuildAsTheApplication();

            Assert.Same(resolver.Resolve<IOnvifUrlService>(), resolver.Resolve<IOnvifUrlService>());
            // IOnvifDeviceService is not single-instance, so two resolves give two objects.
            Assert.NotSame(resolver.Resolve<IOnvifDeviceService>(), resolver.Resolve<IOnvifDeviceService>());
        }

        [Fact]
        public void AllImplementationsComeInRegistrationOrder()
        {
            var resolver = BuildAsTheApplication();
            var engine = typeof(AcsCtt.Core.DeviceTester.ICompatibilityTesterService).Assembly;
            var testModule = engine.GetType("AcsCtt.Core.Tests.Private.ITestModule", true);
            // Builds the request for IEnumerable of the internal ITestModule at run time.
            var resolve = typeof(IServiceResolver).GetMethod(nameof(IServiceResolver.Resolve)).MakeGenericMethod(typeof(IEnumerable<>).MakeGenericType(testModule));

            var modules = ((IEnumerable)resolve.Invoke(resolver, null)).Cast<object>().Select(m => m.GetType()).ToList();

            // Registered in the order the assembly lists its types; the test modules run in that order.
            Assert.Equal(3, modules.Count);
            // Expected list is every class in the engine assembly implementing the interface, in
            // GetTypes order; Assert.Equal also compares the order.
            Assert.Equal(engine.GetTypes().Where(t => t.IsClass && testModule.IsAssignableFrom(t)), modules);
        }
    }
}
