// Stand-in for Android.OS.Bundle and Android.Runtime.ResourceIdManager, and the Android namespaces the files only import.
using System;
using System.Reflection;

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // As on Android: lets the app's generated Resource class revise its ids once
        static bool Updated;

        public static void UpdateIdValues()
        {
            if (Updated) return;
            Updated = true;
            Type TheResource = Assembly.GetEntryAssembly()?.GetType("AirCombat3D.Resource");
            TheResource?.GetMethod("UpdateIdValues")?.Invoke(null, null);
        }
    }
}

namespace Android.Views { }
namespace Android.Widget { }
namespace Android.Net { }
namespace Android.Bluetooth { }
