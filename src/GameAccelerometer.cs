/*
 * Keeps the latest accelerometer reading for the game. Initialize registers a listener with the
 * sensor service, each sensor event replaces the stored reading, and GetState returns a copy under
 * the same lock.
 */
using Android.Content;
using Android.Hardware;
using Microsoft.Xna.Framework;

namespace AirCombat3D
{
    //Reads the phone's accelerometer through Android's sensor service; GetState gives the latest reading in m/s2 on the device axes
    public class GameAccelerometer : Java.Lang.Object, ISensorEventListener
    {
        static readonly object ReadingLock = new object();
        static AccelerometerState TheState;

        public static void Initialize()
        {
            SensorManager TheSensorManager = (SensorManager)Game.Activity.GetSystemService(Context.SensorService);
            TheSensorManager.RegisterListener(new GameAccelerometer(), TheSensorManager.GetDefaultSensor(SensorType.Accelerometer), SensorDelay.Game);
        }

        public static AccelerometerState GetState()
        {
            lock (ReadingLock)
            {
                // Before any event arrives, this is the default reading, a zero vector.
                return TheState;
            }
        }

        public void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy)
        {
        }

        public void OnSensorChanged(SensorEvent e)
        {
            lock (ReadingLock)
            {
                // Three floats are written here as one struct; the lock keeps GetState from
                // reading a half-updated vector.
                TheState = new AccelerometerState(new Vector3(e.Values[0], e.Values[1], e.Values[2]));
            }
        }
    }
}
