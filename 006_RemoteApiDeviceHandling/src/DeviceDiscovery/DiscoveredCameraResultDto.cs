/*
 * Carries one camera found during discovery together with the result of that discovery and how the
 * camera was found, as a data contract. All three values are set once in the constructor and
 * cannot be changed afterwards by callers.
 */
using System.Runtime.Serialization;
using RemoteApi.Common;
using RemoteApi.DeviceHandling.Devices;

namespace RemoteApi.DeviceHandling.DeviceDiscovery
{
	[DataContract(Namespace = DataContract.Namespace)]
	public class DiscoveredCameraResultDto
	{
		/// <summary>
		/// The constructor stores its arguments as given, without null checks. The constructor
		/// parameter named resultType ends up in ResultTypeDto.
		/// </summary>
		public DiscoveredCameraResultDto(DiscoveredCameraDto discoveredCameraDto, DiscoveryResultTypeDto resultType,
			DiscoveryTypeDto discoveryType)
		{
			DiscoveredCameraDto = discoveredCameraDto;
			ResultTypeDto = resultType;
			DiscoveryTypeDto = discoveryType;
		}

		[DataMember]
		public DiscoveredCameraDto DiscoveredCameraDto { get; private set; }

		[DataMember]
		public DiscoveryResultTypeDto ResultTypeDto { get; private set; }

		[DataMember]
		public DiscoveryTypeDto DiscoveryTypeDto { get; private set; }
	}
}
