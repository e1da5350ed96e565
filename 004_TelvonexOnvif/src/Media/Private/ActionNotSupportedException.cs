/*
 * Wraps an inner exception under the fixed message "Action is not supported".
 */
namespace Telvonex.Onvif.Media.Private
{
	using System;

	internal class ActionNotSupportedException : OnvifException
	{
		public ActionNotSupportedException(Exception innerException)
			: base(innerException,"Action is not supported")
		{
		}
	}
}
