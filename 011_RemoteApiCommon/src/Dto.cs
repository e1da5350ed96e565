using System;
using System.Runtime.Serialization;

namespace RemoteApi.Common
{
	/// <summary>
	/// Base of the remote-API contracts: each carries the id of the server it comes from.
	/// </summary>
	[DataContract(Namespace = DataContract.Namespace)]
	public class Dto
	{
		/// <summary>
		/// The id of this server process; contracts built without a server id carry it.
		/// </summary>
		public static readonly Guid ServerGuid = Guid.NewGuid();

		protected Dto() : this(ServerGuid)
		{
		}

		protected Dto(Guid serverId)
		{
			ServerId = serverId;
		}

		[DataMember]
		public Guid ServerId { get; private set; }
	}
}
