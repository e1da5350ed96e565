/*
 * Holds one process-wide resolver that later Resolve calls forward to; SetDefaultResolver must run
 * first, and calling it again replaces the earlier one.
 */
using System;

namespace Telvonex.DependencyInjection
{
    /// <summary>
    /// The application's default resolver, set once the container is built.
    /// </summary>
    public static class ServiceResolver
    {
        private static IServiceResolver defaultResolver;

        public static void SetDefaultResolver(IServiceResolver resolver)
        {
            defaultResolver = resolver;
        }

        public static T Resolve<T>()
        {
            // Until a non-null resolver is set, every call throws rather than returning a default
            // value.
            if (defaultResolver == null)
            {
                throw new InvalidOperationException("No default resolver has been set.");
            }

            return defaultResolver.Resolve<T>();
        }
    }
}
