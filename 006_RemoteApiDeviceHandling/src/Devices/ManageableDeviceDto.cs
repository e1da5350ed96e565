/*
 * Describes a managed device as a database-backed contract for a listing: identity, product type,
 * network addresses, port, MAC address, camera and tag names, firmware, DHCP use, UPnP name,
 * statuses, server name, user name and API mode. Only Address, Port, NetworkStatus and
 * MaintenanceStatus have public setters. All the other members are fixed once the constructor has
 * run.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using RemoteApi.Common;
using RemoteApi.DeviceHandling.AssignIp;
using RemoteApi.Video.Cameras;

namespace RemoteApi.DeviceHandling.Devices
{
	[DataContract(Namespace = DataContract.Namespace)]
	public class ManageableDeviceDto : DBDto
	{
		/// <summary>
		/// Only id and version reach the DBDto base, with no server id. The lists are stored by
		/// reference, so changes the caller makes to them later show through this object.
		/// </summary>
		public ManageableDeviceDto(int? id, int? version, string model, ProductType productType, string address, string hostName,
			string linkAddress, string linkHostName, int port, string macAddress, IReadOnlyList<string> cameraNames, IList<string> tagNames, string firmwareVersion,
			bool useDhcp, string upnpFriendlyName, NetworkStatus networkStatus, MaintenanceStatus maintenanceStatus, string serverName,
			string userName, ApiModeDto apiMode)
			: base(id, version)
		{
			Model = model;
			ProductType = productType;
			Address = address;
			HostName = hostName;
			LinkAddress = linkAddress;
			LinkHostName = linkHostName;
			Port = port;
			MacAddress = macAddress;
			CameraNames = cameraNames;
			TagNames = tagNames;
			FirmwareVersion = firmwareVersion;
			UseDhcp = useDhcp;
			UpnpFriendlyName = upnpFriendlyName;
			NetworkStatus = networkStatus;
			MaintenanceStatus = maintenanceStatus;
			ServerName = serverName;
			UserName = userName;
			ApiMode = apiMode;
		}

		[DataMember]
		public string Model { get; private set; }
		[DataMember]
		public ProductType ProductType { get; private set; }
		/// <summary>
		/// Address and Port can be changed after construction, unlike HostName and the link fields,
		/// which keep their constructor values.
		/// </summary>
		[DataMember]
		public string Address { get; set; }
		[DataMember]
		public string HostName { get; private set; }
		[DataMember]
		public string LinkAddress { get; private set; }
		[DataMember]
		public string LinkHostName { get; private set; }
		[DataMember]
		public int Port { get; set; }
		[DataMember]
		public string MacAddress { get; private set; }
		/// <summary>
		/// Camera names are exposed read-only. Tag names are exposed as IList, so holders can
		/// change the list.
		/// </summary>
		[DataMember]
		public IReadOnlyList<string> CameraNames { get; private set; }
		[DataMember]
		public IList<string> TagNames { get; private set; }
		[DataMember]
		public string ServerName { get; private set; }
		[DataMember]
		public string FirmwareVersion { get; private set; }
		[DataMember]
		public bool UseDhcp { get; private set; }
		[DataMember]
		public string UpnpFriendlyName { get; private set; }
		[DataMember]
		public NetworkStatus NetworkStatus { get; set; }
		[DataMember]
		public MaintenanceStatus MaintenanceStatus { get; set; }
		[DataMember]
		public string UserName { get; private set; }
		[DataMember]
		public ApiModeDto ApiMode { get; private set; }
	}
}
