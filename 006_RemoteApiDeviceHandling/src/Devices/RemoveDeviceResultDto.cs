/*
 * Reports the outcome of removing a device, with its entity and contact info, as a data contract
 * built without a server id.
 */
using System.Runtime.Serialization;
using RemoteApi.Common;

namespace RemoteApi.DeviceHandling.Devices
{
	[DataContract(Namespace = DataContract.Namespace)]
	public class RemoveDeviceResultDto : Dto
	{
		/// <summary>
		/// All three values are stored unchecked. Assigning Entity before Result has no effect,
		/// because the setters do nothing but store.
		/// </summary>
		public RemoveDeviceResultDto(DeviceOperationResult result, EntityDto entity, ContactInfoDto contactInfoDto)
		{
			Entity = entity;
			Result = result;
			ContactInfoDto = contactInfoDto;
		}

		[DataMember]
		public DeviceOperationResult Result { get; private set; }
		[DataMember]
		public EntityDto Entity { get; private set; }
		[DataMember]
		public ContactInfoDto ContactInfoDto { get; private set; }
	}
}
