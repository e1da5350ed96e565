using System;
using Telvonex.MediaStreaming;

namespace AcsCore.MediaFileFormat
{
	public static class SimpleChecksumDigitalSignature
	{
		public static uint CalculateDigitalSignature(MediaFrame mediaFrame)
		{
			// A null frame gives 0, which VerifyDigitalSignature treats as Unknown.
			uint signature = 0;
			if (mediaFrame != null)
			{
				signature = CalculateChecksum(mediaFrame.GetData(), mediaFrame.StartTime.Ticks);
			}
			return signature;
		}

		/// <summary>
		/// Returns Unknown for null data, for a stored 0, or for a stored value of the older form.
		/// Otherwise it returns Pass or Fail by comparing against the full checksum.
		/// </summary>
		public static DigitalSignatureResult VerifyDigitalSignature(Byte[] data, DateTime startTime, uint previousResult)
		{
			if (data == null)
			{
				return DigitalSignatureResult.Unknown;
			}
			// The older form is rebuilt from the length and start time so that it can be
			// recognised.
			uint signature = 0;
			signature = CalculateChecksum(data.Length, signature);
			signature = CalculateChecksum(startTime.Ticks, signature);

			// A signature of the older form covers only the length and the low bits of the start
			// time, so it cannot tell whether the payload is intact.
			if (previousResult == 0 || previousResult == signature)
			{
				return DigitalSignatureResult.Unknown;
			}
			return (CalculateChecksum(data, startTime.Ticks) == previousResult) ? DigitalSignatureResult.Pass : DigitalSignatureResult.Fail;
		}

		/// <summary>
		/// FNV-1a over the eight bytes of the start time and every payload byte, so a change to
		/// either changes the signature.
		/// </summary>
		private static uint CalculateChecksum(byte[] data, long startTimeTicks)
		{
			uint checksum = 2166136261;
			for (int i = 0; i < 8; i++)
			{
				checksum = (checksum ^ (byte)(startTimeTicks >> (i * 8))) * 16777619;
			}
			foreach (byte value in data)
			{
				checksum = (checksum ^ value) * 16777619;
			}
			return checksum;
		}

		private static uint CalculateChecksum(int dataLength, uint checksum)
		{
			uint input = (uint)dataLength;
			for (int i = 0; i < 4; i++)
			{
				int bitShift = i * 8;
				uint value = (input & (0x000000ffu << bitShift)) >> bitShift;
				// Each step shifts left one bit, ORs in the byte, then XORs with the previous
				// value.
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
