// Stand-in for Android's sensor API (Android.Hardware) as GameAccelerometer uses it. The sensor is the phone's
// accelerometer (AirCombat3D.Phone.PhoneDevices): a registered listener gets a reading every SensorDelay period.
using System.Collections.Generic;
using System.Threading;

namespace Android.Hardware
{
    public enum SensorType
    {
        Accelerometer = 1
    }

    public enum SensorDelay
    {
        Fastest = 0,
        Game = 1,
        Ui = 2,
        Normal = 3
    }

    public enum SensorStatus
    {
        Unreliable = 0,
        AccuracyLow = 1,
        AccuracyMedium = 2,
        AccuracyHigh = 3
    }

    public class Sensor
    {
        public SensorType Type { get; internal set; }
    }

    public class SensorEvent
    {
        public Sensor Sensor { get; internal set; }
        public IList<float> Values { get; internal set; }
    }

    public interface ISensorEventListener
    {
        void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);
        void OnSensorChanged(SensorEvent e);
    }

    public class SensorManager
    {
        static readonly int[] DelayMilliseconds = { 0, 20, 66, 200 };

        public Sensor GetDefaultSensor(SensorType Type)
        {
            return Type == SensorType.Accelerometer ? new Sensor { Type = Type } : null;
        }

        public bool RegisterListener(ISensorEventListener Listener, Sensor TheSensor, SensorDelay Delay)
        {
            if (TheSensor == null) return false;
            // Fastest (0 ms) is read every 5 ms, so the loop always pauses between readings.
            int Period = System.Math.Max(DelayMilliseconds[(int)Delay], 5);
            // Readings arrive on a background thread of this stub's own, unlike Android, which
            // delivers them on the app's main thread when no handler is given.
            Thread Reader = new Thread(() =>
            {
                Listener.OnAccuracyChanged(TheSensor, SensorStatus.AccuracyHigh);
                while (true)
                {
                    Microsoft.Xna.Framework.Vector3 Reading = AirCombat3D.Phone.PhoneDevices.ReadAccelerometer(Period / 1000f);
                    Listener.OnSensorChanged(new SensorEvent { Sensor = TheSensor, Values = new[] { Reading.X, Reading.Y, Reading.Z } });
                    Thread.Sleep(Period);
                }
            });
            Reader.IsBackground = true;
            Reader.Start();
            return true;
        }
    }
}
