using System.Runtime.Serialization;

namespace RemoteApi.Common
{
	/// <summary>
	/// Names a database entity by its id and version.
	/// </summary>
	[DataContract(Namespace = DataContract.Namespace)]
	public class EntityDto : DBDto
	{
		public EntityDto(int? id, int? version) : base(id, version)
		{
		}
	}

	/// <summary>
	/// Names a database entity by its id alone.
	/// </summary>
	[DataContract(Namespace = DataContract.Namespace)]
	public class IdDto : DBDto
	{
		public IdDto(int id) : base(id)
		{
		}
	}
}
