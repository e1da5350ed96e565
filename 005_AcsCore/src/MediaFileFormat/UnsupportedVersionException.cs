/*
 * Adds a MediaException subtype with the usual constructor set, including the protected
 * constructor used to deserialize it, so callers can catch unsupported-version failures apart from
 * other media errors.
 */
using System;
using System.Runtime.Serialization;
using Telvonex.MediaStreaming;

namespace AcsCore.MediaFileFormat
{
	[Serializable]
	public class UnsupportedVersionException : MediaException
	{
		public UnsupportedVersionException()
		{
		}

		public UnsupportedVersionException(string message)
			: base(message)
		{
		}

		public UnsupportedVersionException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected UnsupportedVersionException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
