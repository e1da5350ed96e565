/*
 * One product type, Camera, and an empty video-view data contract.
 */
using System.Runtime.Serialization;
using RemoteApi.Common;

namespace RemoteApi.Video.Cameras
{
	public enum ProductType
	{
		Camera
	}

	[DataContract(Namespace = DataContract.Namespace)]
	public class VideoViewDto
	{
	}
}
