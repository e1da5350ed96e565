using System;
using Telvonex.MediaStreaming;

namespace AcsCore.MediaFileFormat
{
	public static class SimpleChecksumDigitalSignature
	{
		public static uint CalculateDigitalSignature(MediaFrame mediaFrame)
		{
			uint signature = 0;
			if (mediaFrame != null)
			{
				signature = CalculateChecksum(mediaFrame.GetData().Length, signature);
				signature = CalculateChecksum(mediaFrame.StartTime.Ticks, signature);
			}
			return signature;
		}

		public static DigitalSignatureResult VerifyDigitalSignature(Byte[] data, DateTime startTime, uint previousResult)
		{
			if (data == null)
			{
				return DigitalSignatureResult.Unknown;
			}
			uint signature = 0;
			signature = CalculateChecksum(data.Length, signature);
			signature = CalculateChecksum(startTime.Ticks, signature);

			if (previousResult == 0)
			{
				return DigitalSignatureResult.Unknown;
			}
			return (signature == previousResult) ? DigitalSignatureResult.Pass : DigitalSignatureResult.Fail;
		}

		private static uint CalculateChecksum(int dataLength, uint checksum)
		{
			uint input = (uint)dataLength;
			for (int i = 0; i < 4; i++)
			{
				int bitShift = i * 8;
				uint value = (input & (0x000000ffu << bitShift)) >> bitShift;
				checksum = ((checksum << 1) | value) ^ checksum;
			}
			return checksum;
		}

		private static uint CalculateChecksum(long startTimeTicks, uint checksum)
		{
			for (int i = 0; i < 4; i++)
			{
				int bitShift = i * 8;
				uint value = (uint)(startTimeTicks & (0x000000ff << bitShift)) >> bitShift;
				checksum = ((checksum << 1) | value) ^ checksum;
			}
			return checksum;
		}
	}
}
