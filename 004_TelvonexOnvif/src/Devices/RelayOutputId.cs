using System.Globalization;

namespace Telvonex.Onvif.Devices
{
    /// <summary>
    /// Token of a relay output. ToString gives the token in quotes, for log messages.
    /// </summary>
    public class RelayOutputId : OnvifEntityId
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RelayOutputId"/> class.
        /// </summary>
        /// <param name="token">The token.</param>
        public RelayOutputId(string token) : base(token)
        {
        }

        /// <summary>Performs an explicit conversion from <see cref="string"/> to <see cref="RelayOutputId"/>.</summary>
        /// <param name="token">The token.</param>
        /// <returns>The result of the conversion.</returns>
        public static explicit operator RelayOutputId(string token)
        {
            // Allows writing (RelayOutputId)token. A null token reaches the base constructor
            // unchanged.
            return new RelayOutputId(token);
        }

        /// <summary>Returns a <see cref="string"/> that represents this instance.</summary>
        /// <returns>A <see cref="string"/> that represents this instance.</returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Relay output \"{0}\"", Token);
        }
    }
}
