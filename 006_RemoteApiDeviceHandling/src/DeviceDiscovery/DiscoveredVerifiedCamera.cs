/*
 * Defines data contracts used while discovering devices and checking them. One asks the server to
 * verify a device reached through given connection info, tied to a discovery id. One holds a user
 * name and password. One describes a discovered auxiliary device and adds a name to the fields of
 * its base.
 */
using System;
using System.Runtime.Serialization;
using RemoteApi.Common;
using RemoteApi.DeviceHandling.DeviceCredentials;
using RemoteApi.DeviceHandling.Devices;

namespace RemoteApi.DeviceHandling.DeviceDiscovery
{
	[DataContract(Namespace = DataContract.Namespace)]
	public class VerifyDeviceRequestDto : Dto
	{
		/// <summary>
		/// Both values are stored unchecked. The server id goes to the Dto base.
		/// </summary>
		public VerifyDeviceRequestDto(Guid serverId, ConnectionInfoDto connectionInfoDto, string discoveryId) : base(serverId)
		{
			ConnectionInfoDto = connectionInfoDto;
			DiscoveryId = discoveryId;
		}

		[DataMember]
		public ConnectionInfoDto ConnectionInfoDto { get; private set; }

		[DataMember]
		public string DiscoveryId { get; private set; }
	}

	[DataContract(Namespace = DataContract.Namespace)]
	public class CredentialDto : Dto
	{
		/// <summary>
		/// No server id is passed, so the Dto base is built through its parameterless constructor.
		/// </summary>
		public CredentialDto(string userName, string password)
		{
			UserName = userName;
			Password = password;
		}
		[DataMember]
		public string UserName { get; private set; }
		[DataMember]
		public string Password { get; private set; }
	}

	[DataContract(Namespace = DataContract.Namespace)]
	public class DiscoveredAuxiliaryDeviceDto : DiscoveredDeviceDto
	{
		public DiscoveredAuxiliaryDeviceDto(string ipAddress, int httpPort, string hostName, ApiModeDto apiMode, string macAddress, string discoveryId, string model, bool? isPasswordProtected, int maxPasswordLength, bool isSupportingHttps, bool isSupportingDigest, ErrorStatusDto errorStatusDto, string interfaceId)
			: base(ipAddress, httpPort, hostName, apiMode, macAddress, discoveryId, model, isPasswordProtected, maxPasswordLength, isSupportingHttps, isSupportingDigest, errorStatusDto, interfaceId)
		{
		}

		/// <summary>
		/// The constructor does not take a name, so Name stays null until a caller sets it after
		/// construction.
		/// </summary>
		[DataMember]
		public string Name { get; set; }
	}
}
