// Stand-in for Android's Context (Android.Content), the Android.Content.PM enums the activity attribute names,
// and the asset manager (Android.Content.Res) that reads the app's Assets folder, shipped beside the program.
using System;
using System.IO;
using Android.Hardware;

namespace Android.Content
{
    public class Context
    {
        public const string SensorService = "sensor";
        static readonly SensorManager TheSensorManager = new SensorManager();

        public object GetSystemService(string Name)
        {
            return Name == SensorService ? TheSensorManager : null;
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    public enum ScreenOrientation
    {
        Landscape = 0,
        Portrait = 1,
        SensorLandscape = 6
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80
    }
}

namespace Android.Content.Res
{
    public class AssetManager
    {
        public Stream Open(string FileName)
        {
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, FileName));
        }
    }
}
