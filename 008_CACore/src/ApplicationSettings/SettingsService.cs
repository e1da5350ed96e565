using System;
using System.Collections.Concurrent;

namespace CA.Core.ApplicationSettings
{
    /// <summary>
    /// Where a program puts the settings objects it has and its parts fetch them by type.
    /// </summary>
    public static class SettingsService
    {
        private static readonly ConcurrentDictionary<Type, object> Settings = new ConcurrentDictionary<Type, object>();

        public static void Register<T>(T settings)
            where T : class
        {
            Settings[typeof(T)] = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        /// <exception cref="InvalidOperationException">No settings of this type were registered.</exception>
        public static T Get<T>()
            where T : class
        {
            object settings;
            if (!Settings.TryGetValue(typeof(T), out settings))
            {
                throw new InvalidOperationException("No settings of type " + typeof(T).Name + " are registered.");
            }

            return (T)settings;
        }
    }
}
