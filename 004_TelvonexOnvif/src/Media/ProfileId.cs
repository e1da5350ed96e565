/*
 * Typed token for a media profile that can also mint a fresh token through Create.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Telvonex.Onvif.Media
{
    public class ProfileId : OnvifEntityId
    {
        private const int MaxMediaProfileTokenLength = 12;

        public ProfileId(string token)
            : base(token)
        {
        }

        /// <summary>
        /// Create takes 12 / 2 = 6 bytes from a new Guid and writes each as two uppercase hex
        /// digits, so bytes 0x1F 0x00 … become "1F00…". X2 always gives two characters per byte, so
        /// the token is always exactly 12 characters long.
        /// </summary>
        public static ProfileId Create()
        {
            // One byte per 2 hex byte characters.
            var bytes = new byte[ProfileId.MaxMediaProfileTokenLength / 2];

            // Fill with random bytes.
            Array.Copy(Guid.NewGuid().ToByteArray(), bytes, bytes.Length);

            return new ProfileId(
                string.Concat(
                    bytes.Select(b => b.ToString("X2", CultureInfo.InvariantCulture))));
        }

        public static explicit operator ProfileId(string token)
        {
            return new ProfileId(token);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "ONVIF profile: {0}", Token);
        }
    }
}
