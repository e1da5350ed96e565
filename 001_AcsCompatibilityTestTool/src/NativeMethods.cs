/*
 * Imports the Windows shell32 SHChangeNotify function, which tells the shell that items or file
 * associations changed.
 */
using System.Runtime.InteropServices;

namespace AcsCompatibilityTestTool
{
    // https://stackoverflow.com/questions/5524605/updating-the-icon-cache
    internal static class NativeMethods
    {
        [DllImport("shell32.dll")]
        public static extern int SHChangeNotify(int eventId, int flags, nint item1, nint item2);
    }
}
