using System.Runtime.Serialization;

namespace RemoteApi.Common
{
	/// <summary>
	/// Base of the events a server sends to its clients.
	/// </summary>
	[DataContract(Namespace = DataContract.Namespace)]
	public class ServerEventArgs
	{
	}
}
