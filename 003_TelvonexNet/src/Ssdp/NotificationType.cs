namespace Telvonex.Net.Ssdp
{
    /// <summary>
    /// What an SSDP packet tells of its device: nothing (a search response), that it is there, or
    /// that it leaves.
    /// </summary>
    public enum NotificationType
    {
        None,
        Announce,
        Leave
    }
}
