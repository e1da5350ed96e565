namespace Telvonex.Onvif.Ptz
{
    /// <summary>
    /// A speed (or, for a continuous move, a velocity) of pan and tilt, and of zoom.
    /// </summary>
    public class Speed
    {
        public Speed(float pan, float tilt, float zoom)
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
