// Stand-in for Squirrel's SquirrelAwareApp (handles the installer's --squirrel-* events at
// start): this updater never installs, updates or removes the application, so no event arrives
// and no handler is called.
using System;
using NuGet;

namespace Squirrel
{
    public static class SquirrelAwareApp
    {
        public static void HandleEvents(
            Action<SemanticVersion> onInitialInstall,
            Action<SemanticVersion> onAppUpdate,
            Action<SemanticVersion> onAppObsoleted,
            Action<SemanticVersion> onAppUninstall)
        {
        }
    }
}
