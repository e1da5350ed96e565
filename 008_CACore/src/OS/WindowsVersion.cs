using System;

namespace CA.Core.OS
{
    /// <summary>
    /// Internal version numbers of Windows releases, as Environment.OSVersion.Version reports them.
    /// </summary>
    public static class WindowsVersion
    {
        /// <summary>
        /// Windows Vista and Windows Server 2008 share this version.
        /// </summary>
        public static readonly Version WindowsVistaVersion = new Version(6, 0);
    }
}
