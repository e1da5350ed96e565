/*
 * Turns each StartPosition value into display text as an extension method, and throws
 * ArgumentException for any value outside the two cases.
 */
using System;

namespace AcsCore.MediaFileFormat
{
	public static class StartPositionConverter
	{
		public static string ToText(this StartPosition startPosition)
		{
			switch (startPosition)
			{
				case StartPosition.BeforeOrAtStartTime:
					return "Before or at start time.";
				case StartPosition.AfterStartTime:
					return "After start time";
				default:
					throw new ArgumentException("Unknown enum value: " + startPosition, "startPosition");
			}
		}
	}
}
