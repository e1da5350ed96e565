/*
 * Holds video rate limits as a value type of object, whose equality and hash code compare all
 * three limits.
 */
namespace Telvonex.Onvif.Media
{

	public class VideoRateLimit
	{
		public VideoRateLimit(int bitRateLimit = 0,int encodingInterval = 1,double frameRateLimit = 0.0)
		{
			this.BitRateLimit = bitRateLimit;
			this.EncodingInterval = encodingInterval;
			this.FrameRateLimit = frameRateLimit;
		}

		/// <summary>
		/// A call with no arguments binds here rather than to the optional-parameter constructor,
		/// and it gives the same values: 0, 1 and 0.0.
		/// </summary>
		public VideoRateLimit()
		{
			this.EncodingInterval = 1;
		}

		public int BitRateLimit { get; private set; }
		public int EncodingInterval { get; private set; }
		public double FrameRateLimit { get; private set; }

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
      
			if (object.ReferenceEquals(this,obj))
			{
				return true;
			}
      
			if (obj.GetType() != this.GetType())
			{
				return false;
			}

			var other = (VideoRateLimit)obj;

			// double.Equals treats NaN as equal to NaN, which keeps Equals consistent with
			// GetHashCode.
			return this.FrameRateLimit.Equals(other.FrameRateLimit) && this.EncodingInterval == other.EncodingInterval &&
					 this.BitRateLimit == other.BitRateLimit;
		}

		public override int GetHashCode()
		{
			// Multiplying by 397 lets overflow wrap instead of throwing.
			unchecked
			{
				var hashCode = this.FrameRateLimit.GetHashCode();
				hashCode = (hashCode*397)^this.EncodingInterval;
				hashCode = (hashCode*397)^this.BitRateLimit;
				return hashCode;
			}
		}
	}
}
