/*
 * An empty data contract written in the remote-API XML namespace.
 */
using System.Runtime.Serialization;

namespace RemoteApi.Common
{
	[DataContract(Namespace = DataContract.Namespace)]
	public class ContactInfoDto
	{
	}
}
