// Stand-in for Squirrel's UpdateManager (the application's updater): a plain updater that never
// installed the application and finds no update at the address it is given. Only the members
// App.xaml.cs calls.
using System;
using System.Threading.Tasks;
using NuGet;

namespace Squirrel
{
    public class UpdateManager : IDisposable
    {
        public UpdateManager(string urlOrPath)
        {
            UrlOrPath = urlOrPath;
        }

        public string UrlOrPath { get; }

        /// <summary>
        /// Null: the application was not installed by this updater.
        /// </summary>
        public SemanticVersion CurrentlyInstalledVersion()
        {
            return null;
        }

        /// <summary>
        /// Null: no update was found, so nothing was applied.
        /// </summary>
        public Task<ReleaseEntry> UpdateApp()
        {
            return Task.FromResult<ReleaseEntry>(null);
        }

        /// <summary>
        /// Creates no shortcut: the shortcuts belong to an installation, which this updater never makes.
        /// </summary>
        public void CreateShortcutsForExecutable(string exeName, ShortcutLocation locations, bool updateOnly, string programArguments, string icon)
        {
        }

        public void Dispose()
        {
        }
    }
}
