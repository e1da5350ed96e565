namespace Telvonex.Net.Discovery.Private.Protocol.Bonjour
{
    internal interface IBonjourParser
    {
        /// <summary>Returns null for a packet that is no answer of a device.</summary>
        BonjourDevice Parse(byte[] data);
    }
}
