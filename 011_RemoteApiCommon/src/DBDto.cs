using System;
using System.Runtime.Serialization;

namespace RemoteApi.Common
{
	/// <summary>
	/// A contract for a database entity: its id and version, null while it has none.
	/// </summary>
	[DataContract(Namespace = DataContract.Namespace)]
	public class DBDto : Dto
	{
		protected DBDto(int? id = null, int? version = null)
		{
			Id = id;
			Version = version;
		}

		protected DBDto(Guid serverId, int? id, int? version) : base(serverId)
		{
			Id = id;
			Version = version;
		}

		[DataMember]
		public int? Id { get; protected set; }
		[DataMember]
		public int? Version { get; protected set; }
	}
}
