/*
 * Describes an auxiliary device as a database-backed contract: address, port, model, API mode,
 * credentials, status and a client tag. Every constructor argument is optional, so callers name
 * only the values they need. Clone rebuilds an equal instance through the same constructor, so
 * Clone and the constructor must stay in step.
 */
using System;
using System.Runtime.Serialization;
using RemoteApi.Common;

namespace RemoteApi.DeviceHandling.Devices
{
	[DataContract(Namespace = DataContract.Namespace)]
	public class AuxDeviceDto : DBDto
	{
		/// <summary>
		/// Defaults: port 80, ApiModeDto.Vapix, NetworkStatus.Ok, MaintenanceStatus.Inactive and an
		/// empty Guid for clientTag. The base always gets ServerGuid, together with id and
		/// deviceVersion.
		/// </summary>
		public AuxDeviceDto(
			string address = null,
			int port = 80,
			string model = null,
			ApiModeDto apiMode = ApiModeDto.Vapix,
			string macAddress = null,
			string name = null,
			NetworkStatus networkStatus = NetworkStatus.Ok,
			MaintenanceStatus maintenanceStatus = MaintenanceStatus.Inactive,
			bool hasDefaultPassword = false,
			string userName = null,
			string password = null,
			int? id = null,
			string interfaceId = null,
			int? deviceVersion = null,
			int? auxDeviceVersion = null,
			Guid clientTag = new Guid()) : base(ServerGuid, id, deviceVersion)
		{
			Address = address;
			Port = port;
			Model = model;
			ApiMode = apiMode;
			MacAddress = macAddress;
			Name = name;
			NetworkStatus = networkStatus;
			MaintenanceStatus = maintenanceStatus;
			HasDefaultPassword = hasDefaultPassword;
			UserName = userName;
			Password = password;
			InterfaceId = interfaceId;
			AuxDeviceVersion = auxDeviceVersion;
			ClientTag = clientTag;
		}
		[DataMember]
		public string Address { get; private set; }
		[DataMember]
		public int Port { get; private set; }
		[DataMember]
		public string Model { get; set; }
		[DataMember]
		public ApiModeDto ApiMode { get; set; }
		[DataMember]
		public string MacAddress { get; set; }
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public NetworkStatus NetworkStatus { get; set; }
		[DataMember]
		public MaintenanceStatus MaintenanceStatus { get; set; }
		[DataMember]
		public bool HasDefaultPassword { get; set; }
		[DataMember]
		public string UserName { get; set; }
		[DataMember]
		public string Password { get; set; }
		[DataMember]
		public string InterfaceId { get; set; }
		[DataMember]
		public int? AuxDeviceVersion { get; private set; }
		[DataMember]
		public Guid ClientTag { get; set; }

		/// <summary>
		/// Arguments are passed by position in the constructor's order, so a new parameter must be
		/// added here in the same place. Every copied member is a string, a value type or a
		/// nullable int, so changing the clone never affects the source. The base Version goes back
		/// in as deviceVersion.
		/// </summary>
		public AuxDeviceDto Clone()
		{
			return new AuxDeviceDto(Address, Port, Model, ApiMode, MacAddress, Name, NetworkStatus, MaintenanceStatus, HasDefaultPassword, UserName, Password, Id, InterfaceId, Version, AuxDeviceVersion, ClientTag);
		}
	}
}
