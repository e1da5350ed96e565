namespace Telvonex.Vapix.Parameters
{
    /// <summary>
    /// Names of VAPIX parameters, as a parameter list request names them and its answer gives
    /// them back (without the "root." in front).
    /// </summary>
    public static class Properties
    {
        public static class System
        {
            public const string SerialNumber = "Properties.System.SerialNumber";
        }
    }

    public static class Network
    {
        public const string BootProto = "Network.BootProto";
    }
}
