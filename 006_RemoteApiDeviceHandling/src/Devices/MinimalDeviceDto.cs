/*
 * Names a device by database id, by name, by both, or by neither.
 */
using System.Runtime.Serialization;
using RemoteApi.Common;

namespace RemoteApi.DeviceHandling.Devices
{
	[DataContract(Namespace = DataContract.Namespace)]
	public class MinimalDeviceDto : DBDto
	{
		public MinimalDeviceDto() : base(null)
		{
		}

		public MinimalDeviceDto(int id) : base(id)
		{
		}

		public MinimalDeviceDto(int id, string name) : base(id)
		{
			Name = name;
		}

		/// <summary>
		/// This overload does not call base(...), so the DBDto base is built through its
		/// parameterless constructor rather than base(null).
		/// </summary>
		public MinimalDeviceDto(string name)
		{
			Name = name;
		}

		[DataMember]
		public string Name { get; private set; }
	}
}
