/*
 * Data contracts for discovery results: a device's address, port, host name, API mode, MAC, model
 * and login facts. The constructor sets each property once, and the DataMember properties are what
 * get serialized. DiscoveredCameraDto is a subtype with no members of its own. Two enums list the
 * kinds of result and the discovery protocols.
 */
using System.Runtime.Serialization;
using RemoteApi.Common;

namespace RemoteApi.DeviceHandling.DeviceDiscovery
{
	/// <summary>
	/// A device that a discovery protocol found, as it answered.
	/// </summary>
	[DataContract(Namespace = DataContract.Namespace)]
	public class DiscoveredDeviceDto
	{
		/// <summary>
		/// Takes every value in one call; the setters are private, and DataContractSerializer fills
		/// the DataMember properties without running this constructor.
		/// </summary>
		public DiscoveredDeviceDto(string ipAddress, int httpPort, string hostName, ApiModeDto apiMode, string macAddress, string discoveryId, string model, bool? isPasswordProtected, int maxPasswordLength, bool isSupportingHttps, bool isSupportingDigest, ErrorStatusDto errorStatusDto, string interfaceId)
		{
			IpAddress = ipAddress;
			HttpPort = httpPort;
			HostName = hostName;
			ApiMode = apiMode;
			MacAddress = macAddress;
			DiscoveryId = discoveryId;
			Model = model;
			// Nullable, so null is kept apart from true and false.
			IsPasswordProtected = isPasswordProtected;
			MaxPasswordLength = maxPasswordLength;
			IsSupportingHttps = isSupportingHttps;
			IsSupportingDigest = isSupportingDigest;
			ErrorStatusDto = errorStatusDto;
			InterfaceId = interfaceId;
		}

		[DataMember]
		public string IpAddress { get; private set; }
		[DataMember]
		public int HttpPort { get; private set; }
		[DataMember]
		public string HostName { get; private set; }
		[DataMember]
		public ApiModeDto ApiMode { get; private set; }
		[DataMember]
		public string MacAddress { get; private set; }
		[DataMember]
		public string DiscoveryId { get; private set; }
		[DataMember]
		public string Model { get; private set; }
		[DataMember]
		public bool? IsPasswordProtected { get; private set; }
		[DataMember]
		public int MaxPasswordLength { get; private set; }
		[DataMember]
		public bool IsSupportingHttps { get; private set; }
		[DataMember]
		public bool IsSupportingDigest { get; private set; }
		[DataMember]
		public ErrorStatusDto ErrorStatusDto { get; private set; }
		[DataMember]
		public string InterfaceId { get; private set; }
	}

	/// <summary>
	/// Needs its own DataContract attribute because that attribute is not inherited; every argument
	/// passes to the base unchanged.
	/// </summary>
	[DataContract(Namespace = DataContract.Namespace)]
	public class DiscoveredCameraDto : DiscoveredDeviceDto
	{
		public DiscoveredCameraDto(string ipAddress, int httpPort, string hostName, ApiModeDto apiMode, string macAddress, string discoveryId, string model, bool? isPasswordProtected, int maxPasswordLength, bool isSupportingHttps, bool isSupportingDigest, ErrorStatusDto errorStatusDto, string interfaceId)
			: base(ipAddress, httpPort, hostName, apiMode, macAddress, discoveryId, model, isPasswordProtected, maxPasswordLength, isSupportingHttps, isSupportingDigest, errorStatusDto, interfaceId)
		{
		}
	}

	/// <summary>
	/// Has no DataContract attribute, unlike the classes above.
	/// </summary>
	public enum DiscoveryResultTypeDto
	{
		Found,
		Lost
	}

	/// <summary>
	/// The discovery protocols of Telvonex.Net.
	/// </summary>
	public enum DiscoveryTypeDto
	{
		Ssdp,
		Bonjour,
		WsDiscovery,
		HttpRange
	}
}
