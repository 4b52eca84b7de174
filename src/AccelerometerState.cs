using Microsoft.Xna.Framework;

namespace AirCombat3D
{
    //One accelerometer reading in m/s2 on the phone's axes
    public struct AccelerometerState
    {
        public Vector3 Acceleration;

        /// <summary>
        /// Vector3 is a struct, so the reading is copied in.
        /// </summary>
        public AccelerometerState(Vector3 AnAcceleration)
        {
            Acceleration = AnAcceleration;
        }
    }
}
