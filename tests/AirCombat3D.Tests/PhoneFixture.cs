using System;
using System.Reflection;
using AirCombat3D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace AirCombat3D.Tests
{
    // Starts the game once as AirCombatActivity.OnCreate does (without its blocking Run) and steps it frame by frame
    public sealed class PhoneFixture : IDisposable
    {
        public readonly AirCombatActivity Activity = new AirCombatActivity();
        public readonly DogFightGame Game;
        static readonly MethodInfo RunThreadWork = typeof(Microsoft.Xna.Framework.Game).Assembly
            .GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

        public PhoneFixture()
        {
            Microsoft.Xna.Framework.Game.Activity = Activity;
            Game = new DogFightGame();
            MethodInfo Loader = typeof(AirCombatActivity).GetMethod("LoadHeightMapFile", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (string Map in new[] { "A", "B", "C", "D" })
            {
                object[] Args = { "Heightmap" + Map + ".raw", new float[129, 129] };
                Loader.Invoke(Activity, Args);
                typeof(TerrainGrid).GetField("HeightMap" + Map).SetValue(null, Args[1]);
            }
            Activity.SetContentView(Game.Window);
            Frames(1);
            for (int Ctr = 0; Ctr < 6000 && State != GameState.MainPage; Ctr++)
            {
                Frames(1);
                System.Threading.Thread.Sleep(10);
            }
        }

        public GameState State
        {
            get { return (GameState)Field("TheGameState"); }
            set { typeof(DogFightGame).GetField("TheGameState", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Game, value); }
        }

        public object Field(string Name)
        {
            return typeof(DogFightGame).GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
        }

        public void Frames(int Count)
        {
            // As the game's own loop: a frame, then the work other threads left for this one (the loading thread's)
            for (int Ctr = 0; Ctr < Count; Ctr++)
            {
                Game.RunOneFrame();
                RunThreadWork.Invoke(null, null);
            }
        }

        // A finger on the touch screen, as the phone's touch panel reports it
        public void Touch(TouchLocationState TouchState, int X, int Y)
        {
            typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic,
                new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) })
                .Invoke(null, new object[] { 1, TouchState, new Vector2(X, Y), false });
        }

        public void Tap(int X, int Y)
        {
            Touch(TouchLocationState.Pressed, X, Y);
            Touch(TouchLocationState.Released, X, Y);
            Frames(2);
        }

        public void Dispose()
        {
        }
    }

    [CollectionDefinition("Phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture>
    {
    }
}
