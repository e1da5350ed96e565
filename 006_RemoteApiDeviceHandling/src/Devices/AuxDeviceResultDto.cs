/*
 * Defines the request and result for editing an auxiliary device. The request extends the general
 * edit request with the auxiliary device's own entity and a name. The result reports the outcome
 * with the device and auxiliary entities, contact info, API mode, MAC address, model and name.
 */
using System;
using System.Runtime.Serialization;
using RemoteApi.Common;

namespace RemoteApi.DeviceHandling.Devices
{
	[DataContract(Namespace = DataContract.Namespace)]
	public class EditAuxDeviceRequestDto : EditDeviceRequestDto
	{
		/// <summary>
		/// serverId, entity and contactInfoDto go to EditDeviceRequestDto. Only the auxiliary
		/// entity and the name are stored here. AuxDeviceEntity can still be replaced after
		/// construction.
		/// </summary>
		public EditAuxDeviceRequestDto(Guid serverId, EntityDto entity, EntityDto auxDeviceEntity,ContactInfoDto contactInfoDto, string name) :
			base(serverId, entity, contactInfoDto)
		{
			AuxDeviceEntity = auxDeviceEntity;
			Name = name;
		}
		[DataMember] public EntityDto AuxDeviceEntity { get; set; }
		[DataMember] public string Name { get; private set; }
	}

	[DataContract(Namespace = DataContract.Namespace)]
	public class EditAuxDeviceResultDto : Dto
	{
		public EditAuxDeviceResultDto(DeviceOperationResult result, EntityDto deviceEntity, EntityDto auxDeviceEntity, ContactInfoDto contactInfoDto, ApiModeDto apiMode, string macAddress, string model, string name)
		{
			Result = result;
			DeviceEntity = deviceEntity;
			AuxDeviceEntity = auxDeviceEntity;
			ContactInfoDto = contactInfoDto;
			ApiMode = apiMode;
			MacAddress = macAddress;
			Model = model;
			Name = name;
		}
		[DataMember] public DeviceOperationResult Result { get; private set; }
		[DataMember] public EntityDto DeviceEntity { get; private set; }
		[DataMember] public EntityDto AuxDeviceEntity { get; private set; }
		[DataMember] public ContactInfoDto ContactInfoDto { get; private set; }
		[DataMember] public ApiModeDto ApiMode { get; private set; }
		[DataMember] public string MacAddress { get; private set; }
		[DataMember] public string Model { get; private set; }
		/// <summary>
		/// Name has a public setter, unlike the other members of this result, so callers can change
		/// it after construction.
		/// </summary>
		[DataMember] public string Name { get; set; }
	}
}
