namespace Telvonex.Vapix
{
    /// <summary>
    /// The HTTP logins a client may answer a device's challenge with.
    /// </summary>
    public enum VapixSecurityMode
    {
        /// <summary>Basic or digest, whichever the device asks for.</summary>
        Basic,

        /// <summary>Digest only; a device that offers no digest login is refused.</summary>
        Digest
    }
}
