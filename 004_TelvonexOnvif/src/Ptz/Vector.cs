namespace Telvonex.Onvif.Ptz
{
    /// <summary>
    /// A position or a translation in the device's default spaces: pan and tilt, and zoom.
    /// </summary>
    public class Vector
    {
        public Vector(float pan, float tilt, float zoom)
        {
            Pan = pan;
            Tilt = tilt;
            Zoom = zoom;
        }

        public float Pan { get; }

        public float Tilt { get; }

        public float Zoom { get; }
    }
}
