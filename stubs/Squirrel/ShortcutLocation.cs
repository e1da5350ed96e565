// Stand-in for Squirrel's ShortcutLocation: where the updater puts the application's shortcuts.
using System;

namespace Squirrel
{
    [Flags]
    public enum ShortcutLocation
    {
        StartMenu = 1,
        Desktop = 2
    }
}
