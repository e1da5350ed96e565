namespace RemoteApi.Common
{
	/// <summary>
	/// The XML namespace every remote-API data contract is written in.
	/// </summary>
	public static class DataContract
	{
		public const string Namespace = "http://schemas.telvonex.com/remoteapi";
	}
}
