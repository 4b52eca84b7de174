// Stand-in for Android's Activity and ActivityAttribute (Android.App), with only what AirCombatActivity uses.
// On a phone Android creates the MainLauncher activity and calls OnCreate; here Program.Main does that through PerformCreate.
using System;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Microsoft.Xna.Framework;

namespace Android.App
{
    public class Activity : Context
    {
        public AssetManager Assets { get; } = new AssetManager();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnRestart()
        {
        }

        // Android shows the game's view here; the phone's touch screen, keys and sensors reach it through the view
        public void SetContentView(GameWindow View)
        {
            AirCombat3D.Phone.PhoneDevices.Attach(View);
        }

        internal void PerformCreate()
        {
            OnCreate(new Bundle());
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }
}
