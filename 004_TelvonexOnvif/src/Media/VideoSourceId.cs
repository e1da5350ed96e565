/*
 * Identifies a video source by its token, which can come from an explicit cast from string, and
 * prints it as Video source "token".
 */
namespace Telvonex.Onvif.Media
{
	using System.Globalization;

	public class VideoSourceId : OnvifEntityId
	{
		public VideoSourceId(string token)
			: base(token)
		{
		}

		public static explicit operator VideoSourceId(string token)
		{
			return new VideoSourceId(token);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture,"Video source \"{0}\"",this.Token);
		}
	}
}
