/*
 * Defines server event arguments that announce devices being removed, as ids, or changed, as full
 * device contracts together with the kind of database modification.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RemoteApi.Common;

namespace RemoteApi.DeviceHandling.Devices
{
	[DataContract(Namespace = DataContract.Namespace)]
	public class DevicesRemovedEventArgs : ServerEventArgs
	{
		public DevicesRemovedEventArgs(IEnumerable<IdDto> deviceIds)
		{
			DeviceIds = deviceIds;
		}
		[DataMember]
		public IEnumerable<IdDto> DeviceIds { get; private set; }
	}

	[DataContract(Namespace = DataContract.Namespace)]
	public class DevicesChangedEventArgs : ServerEventArgs
	{
		public DevicesChangedEventArgs(IEnumerable<ManageableDeviceDto> devices, DatabaseModification modification)
		{
			// Null is rejected straight away, so Devices is never null after construction. An
			// empty sequence is still accepted.
			if (devices == null)
				throw new ArgumentNullException("devices");
			Devices = devices;
			Modification = modification;
		}
		[DataMember]
		public IEnumerable<ManageableDeviceDto> Devices { get; private set; }
		[DataMember]
		public DatabaseModification Modification { get; private set; }
	}
}
