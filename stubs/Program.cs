// Stand-in for Android launching the app: creates the MainLauncher activity and runs its OnCreate as Android does.
// The game's receive thread never ends (on a phone the system ends the process), so the process ends when the game returns.
using System;

namespace AirCombat3D
{
    static class Program
    {
        static void Main()
        {
            new AirCombatActivity().PerformCreate();
            Environment.Exit(0);
        }
    }
}
