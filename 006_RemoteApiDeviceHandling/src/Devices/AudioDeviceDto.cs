/*
 * Describes an audio device by id and name, with flags for a microphone and a speaker. It travels
 * as a data contract.
 */
using System;
using System.Runtime.Serialization;
using RemoteApi.Common;

namespace RemoteApi.DeviceHandling.Devices
{
	[DataContract(Namespace = DataContract.Namespace)]
	public class AudioDeviceDto:Dto
	{
		/// <summary>
		/// This overload takes no server id and forwards the base's ServerGuid instead. Its
		/// hasAudioSource argument is stored as HasMicrophone.
		/// </summary>
		public AudioDeviceDto(int id, string name, bool hasAudioSource, bool hasSpeaker)
			: this(ServerGuid, id, name, hasAudioSource, hasSpeaker)
		{
		}

		public AudioDeviceDto(Guid serverId, int id, string name, bool hasMicrophone, bool hasSpeaker)
			: base(serverId)
		{
			Id = id;
			Name = name;
			HasMicrophone = hasMicrophone;
			HasSpeaker = hasSpeaker;
		}
		private AudioDeviceDto()
		{
		}
		[DataMember]
		public int Id { get; private set; }
		[DataMember]
		public string Name { get; private set; }
		[DataMember]
		public bool HasMicrophone { get; private set; }
		[DataMember]
		public bool HasSpeaker { get; private set; }
	}
}
