/*
 * Defines device contracts from the Obsolete namespace. ConfigurableDeviceDto holds the settings
 * needed to configure a device: address, port, interface id, model, API mode, MAC address,
 * credentials, password flags, statuses and a client tag. DeviceOperationResultDto wraps one such
 * device with a success flag and a DeviceOperationResult. DeviceDto is a fuller read model that
 * adds product type, host name, video views, counts, firmware, link address, network settings and
 * statuses. Most members of ConfigurableDeviceDto have public setters. HasDefaultPassword, and
 * nearly every member of DeviceDto, are fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RemoteApi.Common;
using RemoteApi.DeviceHandling.AssignIp;
using RemoteApi.Video.Cameras;

namespace RemoteApi.DeviceHandling.Devices.Obsolete
{
	[DataContract(Namespace = DataContract.Namespace)]
	public class ConfigurableDeviceDto : DBDto
	{
		/// <summary>
		/// Every argument after serverId is optional. The defaults are port 80, ApiModeDto.Vapix,
		/// both password flags false, NetworkStatus.Ok, MaintenanceStatus.Inactive and an empty
		/// Guid. serverId, id and version go to the DBDto base.
		/// </summary>
		public ConfigurableDeviceDto(Guid serverId, int? id = null, int? version = null, string address = null, int port = 80, string interfaceId = null,
			string model = null, ApiModeDto apiMode = ApiModeDto.Vapix, string macAddress = null, string userName = null,
			string password = null, bool isPasswordChanged = false, bool hasDefaultPassword = false, NetworkStatus networkStatus = NetworkStatus.Ok,
			MaintenanceStatus maintenanceStatus = MaintenanceStatus.Inactive, Guid clientTag = new Guid())
			: base(serverId, id, version)
		{
			Address = address;
			Port = port;
			Model = model;
			ApiMode = apiMode;
			MacAddress = macAddress;
			UserName = userName;
			Password = password;
			IsPasswordChanged = isPasswordChanged;
			HasDefaultPassword = hasDefaultPassword;
			InterfaceId = interfaceId;
			NetworkStatus = networkStatus;
			MaintenanceStatus = maintenanceStatus;
			ClientTag = clientTag;
		}

		/// <summary>
		/// This overload has the same optional parameters without serverId. It forwards them all in
		/// order, with the base's ServerGuid added at the front, so parameters must be added to
		/// both constructors and to the forwarding list.
		/// </summary>
		public ConfigurableDeviceDto(int? id = null, int? version = null, string address = null, int port = 80, string interfaceId = null,
			string model = null, ApiModeDto apiMode = ApiModeDto.Vapix, string macAddress = null, string userName = null,
			string password = null, bool isPasswordChanged = false, bool hasDefaultPassword = false, NetworkStatus networkStatus = NetworkStatus.Ok,
			MaintenanceStatus maintenanceStatus = MaintenanceStatus.Inactive, Guid clientTag = new Guid())
			: this(ServerGuid, id, version, address, port, interfaceId, model, apiMode, macAddress, userName, password, isPasswordChanged, hasDefaultPassword, networkStatus, maintenanceStatus, clientTag)
		{
		}

		/// <summary>
		/// The private parameterless constructor can only be called from inside this class and
		/// leaves every member at its default.
		/// </summary>
		private ConfigurableDeviceDto()
		{
		}

		[DataMember]
		public string Address { get; set; }
		[DataMember]
		public string Model { get; set; }
		[DataMember]
		public int Port { get; set; }
		[DataMember]
		public ApiModeDto ApiMode { get; set; }
		[DataMember]
		public string MacAddress { get; set; }
		[DataMember]
		public string UserName { get; set; }
		[DataMember]
		public string Password { get; set; }
		/// <summary>
		/// IsPasswordChanged is a separate flag from Password and can be set independently of it.
		/// </summary>
		[DataMember]
		public bool IsPasswordChanged { get; set; }
		/// <summary>
		/// HasDefaultPassword has a private setter, so after construction it keeps the value passed
		/// to the constructor.
		/// </summary>
		[DataMember]
		public bool HasDefaultPassword { get; private set; }
		[DataMember]
		public string InterfaceId { get; set; }
		[DataMember]
		public NetworkStatus NetworkStatus { get; set; }
		[DataMember]
		public MaintenanceStatus MaintenanceStatus { get; set; }
		[DataMember]
		public Guid ClientTag { get; set; }
	}

	[DataContract(Namespace = DataContract.Namespace)]
	public class DeviceOperationResultDto : Dto
	{
		/// <summary>
		/// Stores the device, the success flag and the DeviceOperationResult side by side. Nothing
		/// here checks that IsSuccessful agrees with Result.
		/// </summary>
		public DeviceOperationResultDto(Guid serverId, ConfigurableDeviceDto device, bool isSuccessful, DeviceOperationResult result)
			: base(serverId)
		{
			Device = device;
			IsSuccessful = isSuccessful;
			Result = result;
		}
		[DataMember]
		public ConfigurableDeviceDto Device { get; private set; }
		[DataMember]
		public bool IsSuccessful { get; private set; }
		[DataMember]
		public DeviceOperationResult Result { get; private set; }
	}

	[DataContract(Namespace = DataContract.Namespace)]
	public class DeviceDto : DBDto
	{
		/// <summary>
		/// The constructor does not pass anything to a base constructor. It assigns Id and Version
		/// itself, and the base is built through its parameterless constructor. The videoViews list
		/// is stored by reference. VideoSourceCount and ViewCount are taken as given and are not
		/// derived from it.
		/// </summary>
		public DeviceDto(int? id, int? version, string model, ProductType productType, string address, string hostName, int port, string userName, string password,
			IReadOnlyList<VideoViewDto> videoViews, int videoSourceCount, int viewCount, string macAddress, 
			string firmwareVersion, string linkAddress, NetworkSettingsDto networkSettings, NetworkStatus networkStatus, MaintenanceStatus maintenanceStatus)
		{
			Id = id;
			Version = version;
			Model = model;
			ProductType = productType;
			Address = address;
			HostName = hostName;
			Port = port;
			UserName = userName;
			Password = password;
			VideoViews = videoViews;
			VideoSourceCount = videoSourceCount;
			ViewCount = viewCount;
			MacAddress = macAddress;
			FirmwareVersion = firmwareVersion;
			LinkAddress = linkAddress;
			NetworkSettings = networkSettings;
			NetworkStatus = networkStatus;
			MaintenanceStatus = maintenanceStatus;
		}

		[DataMember]
		public string Model { get; private set; }
		[DataMember]
		public ProductType ProductType { get; private set; }
		[DataMember]
		public string Address { get; private set; }
		[DataMember]
		public string HostName { get; private set; }
		[DataMember]
		public int Port { get; private set; }
		[DataMember]
		public string UserName { get; private set; }
		[DataMember]
		public string Password { get; private set; }
		[DataMember]
		public IReadOnlyList<VideoViewDto> VideoViews { get; private set; }
		[DataMember]
		public int VideoSourceCount { get; private set; }
		[DataMember]
		public int ViewCount { get; private set; }
		[DataMember]
		public string MacAddress { get; private set; }
		[DataMember]
		public NetworkSettingsDto NetworkSettings { get; private set; }
		[DataMember]
		public string FirmwareVersion { get; private set; }
		[DataMember]
		public string LinkAddress { get; private set; }
		/// <summary>
		/// Only the two status members can be changed after construction. Every other member of
		/// DeviceDto keeps its constructor value.
		/// </summary>
		[DataMember]
		public NetworkStatus NetworkStatus { get; set; }
		[DataMember]
		public MaintenanceStatus MaintenanceStatus { get; set; }
	}
}
