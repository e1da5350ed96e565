/*
 * Defines the request and result contracts for adding a device. The request carries the server id,
 * contact info, API mode, MAC address and required security mode. The result reports the
 * DeviceOperationResult together with the device entity and the details that were used. Values set
 * in the constructors cannot be changed later through the private setters.
 */
using System;
using System.Runtime.Serialization;
using RemoteApi.Common;

namespace RemoteApi.DeviceHandling.Devices
{
	[DataContract(Namespace = DataContract.Namespace)]
	public class AddDeviceRequestDto : Dto
	{
		/// <summary>
		/// All values are stored exactly as passed and are not validated here.
		/// </summary>
		public AddDeviceRequestDto(Guid serverId, ContactInfoDto contactInfoDto, ApiModeDto apiMode, string macAddress, RequiredSecurityMode requiredSecurityMode)
			: base(serverId)
		{
			ContactInfoDto = contactInfoDto;
			ApiMode = apiMode;
			MacAddress = macAddress;
			RequiredSecurityMode = requiredSecurityMode;
		}

		[DataMember]
		public ContactInfoDto ContactInfoDto { get; private set; }
		[DataMember]
		public ApiModeDto ApiMode { get; private set; }
		[DataMember]
		public string MacAddress { get; private set; }
		[DataMember]
		public RequiredSecurityMode RequiredSecurityMode { get; private set; }
	}

	[DataContract(Namespace = DataContract.Namespace)]
	public class AddDeviceResultDto : Dto
	{
		/// <summary>
		/// This constructor takes no server id, so the Dto base comes from its parameterless
		/// constructor. HasDefaultPassword shows whether the added device still has its default
		/// password.
		/// </summary>
		public AddDeviceResultDto(DeviceOperationResult result, EntityDto device, ContactInfoDto contactInfoDto,
			ApiModeDto apiMode, string macAddress, string model, bool hasDefaultPassword)
		{
			Result = result;
			Device = device;
			ContactInfoDto = contactInfoDto;
			ApiMode = apiMode;
			MacAddress = macAddress;
			Model = model;
			HasDefaultPassword = hasDefaultPassword;
		}
		[DataMember]
		public DeviceOperationResult Result { get; private set; }
		[DataMember]
		public EntityDto Device { get; private set; }
		[DataMember]
		public ContactInfoDto ContactInfoDto { get; private set; }
		[DataMember]
		public ApiModeDto ApiMode { get; private set; }
		[DataMember]
		public string MacAddress { get; private set; }
		[DataMember]
		public string Model { get; private set; }
		[DataMember]
		public bool HasDefaultPassword { get; private set; }
	}
}
