/*
 * Defines the request and result for editing a device. The request names the device entity and the
 * new contact info for a server. The result returns the DeviceOperationResult with the entity,
 * contact info, API mode, MAC address and model. EditAuxDeviceRequestDto derives from the request.
 */
using System;
using System.Runtime.Serialization;
using RemoteApi.Common;

namespace RemoteApi.DeviceHandling.Devices
{
	[DataContract(Namespace = DataContract.Namespace)]
	public class EditDeviceRequestDto : Dto
	{
		public EditDeviceRequestDto(Guid serverId, EntityDto entity, ContactInfoDto contactInfoDto) : base(serverId)
		{
			Entity = entity;
			ContactInfoDto = contactInfoDto;
		}
		[DataMember]
		public EntityDto Entity { get; private set; }
		[DataMember]
		public ContactInfoDto ContactInfoDto { get; private set; }
	}

	[DataContract(Namespace = DataContract.Namespace)]
	public class EditDeviceResultDto : Dto
	{
		/// <summary>
		/// No server id is passed here, so the base is built through its parameterless constructor.
		/// All values are stored as given.
		/// </summary>
		public EditDeviceResultDto(DeviceOperationResult result, EntityDto entity, ContactInfoDto contactInfoDto,
			ApiModeDto apiMode, string macAddress, string model)
		{
			Result = result;
			Entity = entity;
			ContactInfoDto = contactInfoDto;
			ApiMode = apiMode;
			MacAddress = macAddress;
			Model = model;
		}
		[DataMember]
		public DeviceOperationResult Result { get; private set; }
		[DataMember]
		public EntityDto Entity { get; private set; }
		[DataMember]
		public ContactInfoDto ContactInfoDto { get; private set; }
		[DataMember]
		public ApiModeDto ApiMode { get; private set; }
		[DataMember]
		public string MacAddress { get; private set; }
		[DataMember]
		public string Model { get; private set; }
	}
}
