using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Autofac;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;

namespace Telvonex.DependencyInjection
{
    /// <summary>
    /// Builds the application's container: every concrete class of the named assemblies is
    /// registered as itself and as its interfaces, generic class definitions as open generics,
    /// and a class marked <see cref="SingleInstanceAttribute"/> is created once. Nothing is
    /// verified up front; a registration is only checked when it is resolved.
    /// </summary>
    public class ContainerBuilder
    {
        private readonly Autofac.ContainerBuilder builder = new Autofac.ContainerBuilder();

        private readonly HashSet<Type> excludedTypes = new HashSet<Type>();

        public void ExcludedTypes(params Type[] types)
        {
            excludedTypes.UnionWith(types);
        }

        public void RegisterAllTypesInAssemblies(params string[] assemblyNames)
        {
            foreach (var assemblyName in assemblyNames)
            {
                Assembly assembly;
                try
                {
                    assembly = Assembly.Load(assemblyName);
                }
                catch (FileNotFoundException)
                {
                    Log.Debug("Assembly {0} is not present, skipped", assemblyName);
                    continue;
                }

                foreach (var type in GetLoadableTypes(assembly).Where(IsComponent))
                {
                    Register(type);
                }
            }
        }

        public void RegisterAsSingleInstance<T>()
        {
            builder.RegisterType<T>().AsSelf().AsImplementedInterfaces().SingleInstance();
        }

        public void RegisterProvider<T>(Func<T> provider)
        {
            builder.Register(c => provider()).As<T>().ExternallyOwned();
        }

        public IServiceResolver Build()
        {
            return new AutofacServiceResolver(builder.Build());
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        private bool IsComponent(Type type)
        {
            try
            {
                return IsComponentType(type);
            }
            catch (TypeLoadException)
            {
                // Mono hands out types whose field or base types cannot load (WPF is missing
                // there); they fail on first inspection and are skipped like unloadable types.
                return false;
            }
        }

        private bool IsComponentType(Type type)
        {
            return type.IsClass
                   && !type.IsAbstract
                   && !typeof(Delegate).IsAssignableFrom(type)
                   && !typeof(Attribute).IsAssignableFrom(type)
                   && !IsCompilerGenerated(type)
                   && !excludedTypes.Contains(type)
                   && type.GetConstructors().Length > 0;
        }

        /// <summary>
        /// A type the compiler made, or one nested in such a type: the state machine of an async
        /// lambda carries no mark of its own (Debug builds make it a class).
        /// </summary>
        private static bool IsCompilerGenerated(Type type)
        {
            for (; type != null; type = type.DeclaringType)
            {
                if (type.IsDefined(typeof(CompilerGeneratedAttribute), false))
                {
                    return true;
                }
            }

            return false;
        }

        private void Register(Type type)
        {
            var singleInstance = type.IsDefined(typeof(SingleInstanceAttribute), false);
            if (type.IsGenericTypeDefinition)
            {
                var registration = builder.RegisterGeneric(type).AsSelf().AsImplementedInterfaces();
                if (singleInstance)
                {
                    registration.SingleInstance();
                }
            }
            else
            {
                var registration = builder.RegisterType(type).AsSelf().AsImplementedInterfaces();
                if (singleInstance)
                {
                    registration.SingleInstance();
                }
            }
        }

        private sealed class AutofacServiceResolver : IServiceResolver
        {
            private readonly IContainer container;

            public AutofacServiceResolver(IContainer container)
            {
                this.container = container;
            }

            public T Resolve<T>()
            {
                return container.Resolve<T>();
            }
        }
    }
}
