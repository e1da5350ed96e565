/*
 * Server event arguments that carry the ids of devices whose firmware list changed. A null
 * sequence is stored as given.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using RemoteApi.Common;

namespace RemoteApi.DeviceHandling.Devices
{
	[DataContract(Namespace = DataContract.Namespace)]
	public class FirmwareListChangedEventArgs : ServerEventArgs
	{
		public FirmwareListChangedEventArgs(IEnumerable<IdDto> devices)
		{
			Devices = devices;
		}
		[DataMember]
		public IEnumerable<IdDto> Devices { get; private set; }
	}
}
