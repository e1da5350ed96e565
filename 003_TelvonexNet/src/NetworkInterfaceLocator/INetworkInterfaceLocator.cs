namespace Telvonex.Net.NetworkInterfaceLocator
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Finds the local network interface through which a device is reached.
    /// </summary>
    public interface INetworkInterfaceLocator
    {
        /// <exception cref="DeviceUnreachableException">Nothing answers on the address and port.</exception>
        Task<string> GetInterfaceIdAsync(ApiMode apiMode, string address, int port, CancellationToken ct);
    }
}
