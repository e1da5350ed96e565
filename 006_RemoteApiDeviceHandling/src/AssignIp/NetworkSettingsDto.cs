/*
 * A data contract in the shared namespace with no data members.
 */
using System.Runtime.Serialization;
using RemoteApi.Common;

namespace RemoteApi.DeviceHandling.AssignIp
{
	[DataContract(Namespace = DataContract.Namespace)]
	public class NetworkSettingsDto
	{
	}
}
