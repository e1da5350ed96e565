/*
 * A data contract in the shared namespace with no data members.
 */
using System.Runtime.Serialization;
using RemoteApi.Common;

namespace RemoteApi.DeviceHandling.DeviceCredentials
{
	[DataContract(Namespace = DataContract.Namespace)]
	public class ConnectionInfoDto
	{
	}
}
