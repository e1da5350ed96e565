/*
 * Pairs a DeviceOperationResult with the audio device that the operation was about, and builds its
 * Dto base without a server id.
 */
using System.Runtime.Serialization;
using RemoteApi.Common;

namespace RemoteApi.DeviceHandling.Devices
{
	[DataContract(Namespace = DataContract.Namespace)]
	public class AudioDeviceResultDto : Dto
	{
		public AudioDeviceResultDto(DeviceOperationResult result, AudioDeviceDto audioDeviceDto)
		{
			Result = result;
			AudioDeviceDto = audioDeviceDto;
		}

		[DataMember]
		public DeviceOperationResult Result { get; private set; }
		[DataMember]
		public AudioDeviceDto AudioDeviceDto { get; private set; }
	}
}
