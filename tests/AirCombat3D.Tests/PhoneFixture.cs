using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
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
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Found by reflection because it is not public. Skipping it would leave the loading
        /// thread's queued work undone.
        /// </summary>
        static readonly MethodInfo RunThreadWork = typeof(Microsoft.Xna.Framework.Game).Assembly
            .GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        Vector2 LastTap;
        readonly Stopwatch SinceLastTap = Stopwatch.StartNew();

        public PhoneFixture()
        {
            // Set before the game is built, which is built against this activity.
            Microsoft.Xna.Framework.Game.Activity = Activity;
            Game = new DogFightGame();
            // One update a frame, so that frames count the game's updates
            Game.IsFixedTimeStep = false;
            MethodInfo Loader = typeof(AirCombatActivity).GetMethod("LoadHeightMapFile", Private);
            foreach (string Map in new[] { "A", "B", "C", "D" })
            {
                // 129 x 129 heights, one per grid corner of 128 x 128 cells. Args[1] is read back
                // after the call, so the filled map is found whether the loader fills the array or
                // replaces it.
                object[] Args = { "Heightmap" + Map + ".raw", new float[129, 129] };
                Loader.Invoke(Activity, Args);
                typeof(TerrainGrid).GetField("HeightMap" + Map).SetValue(null, Args[1]);
            }
            Activity.SetContentView(Game.Window);
            Frames(1);
            // At most 6000 frames with 10 ms sleeps, a minute or more, to finish loading. If the
            // main page never comes the constructor still returns, and StartTests' first assertion
            // fails.
            for (int Ctr = 0; Ctr < 6000 && State != GameState.MainPage; Ctr++)
            {
                Frames(1);
                Thread.Sleep(10);
            }
        }

        public GameState State
        {
            get { return (GameState)Field("TheGameState"); }
            set { SetField("TheGameState", value); }
        }

        public object Field(string Name)
        {
            return Field(Game, Name);
        }

        // A private field of a game object or of its base class
        public static object Field(object Target, string Name)
        {
            // Looks in the type and only one base class up. A field declared deeper is not found.
            FieldInfo Found = Target.GetType().GetField(Name, Private) ?? Target.GetType().BaseType.GetField(Name, Private);
            return Found.GetValue(Target);
        }

        public void SetField(string Name, object Value)
        {
            // Unlike Field, this looks only in DogFightGame itself.
            typeof(DogFightGame).GetField(Name, Private).SetValue(Game, Value);
        }

        public void Call(string Method)
        {
            typeof(DogFightGame).GetMethod(Method, Private).Invoke(Game, null);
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

        // Steps frames until the condition holds, for at most about five seconds
        public bool Until(Func<bool> Condition)
        {
            // 500 frames with 10 ms sleeps. The condition is checked once more after the loop, so
            // the result reflects the last frame.
            for (int Ctr = 0; Ctr < 500 && !Condition(); Ctr++)
            {
                Frames(1);
                Thread.Sleep(10);
            }
            return Condition();
        }

        // A finger on the touch screen, as the phone's touch panel reports it
        public void Touch(TouchLocationState TouchState, int X, int Y)
        {
            // Always touch id 1, so every event is the same finger.
            typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic,
                new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) })
                .Invoke(null, new object[] { 1, TouchState, new Vector2(X, Y), false });
        }

        public void Tap(int X, int Y)
        {
            // Two taps on one spot within 300 ms make a double tap: let that time pass first
            if (Vector2.Distance(LastTap, new Vector2(X, Y)) < 40f && SinceLastTap.ElapsedMilliseconds < 310)
            {
                Thread.Sleep(310 - (int)SinceLastTap.ElapsedMilliseconds);
                Frames(1);
            }
            Touch(TouchLocationState.Pressed, X, Y);
            Touch(TouchLocationState.Released, X, Y);
            // Both events are queued before any frame runs, so the game sees the press and the
            // release together.
            Frames(2);
            LastTap = new Vector2(X, Y);
            SinceLastTap.Restart();
        }

        public void Tap(Rectangle Button)
        {
            Tap(Button.Center.X, Button.Center.Y);
        }

        // Pressed, moved Steps times by DeltaY, lifted
        public void Drag(int X, int Y, int DeltaY, int Steps)
        {
            // No frame runs between the events, so the whole drag arrives in one frame. The total
            // move is Steps x DeltaY, for example 3 x -50 = 150 up.
            Touch(TouchLocationState.Pressed, X, Y);
            for (int Ctr = 1; Ctr <= Steps; Ctr++)
            {
                Touch(TouchLocationState.Moved, X, Y + Ctr * DeltaY);
            }
            Touch(TouchLocationState.Released, X, Y + Steps * DeltaY);
            Frames(1);
        }

        // Easy on map A: Play, wait for the tilt to calibrate, Continue
        public void StartMission()
        {
            DogFightGame.TheGameDifficulty = GameDifficulty.Easy;
            DogFightGame.TheMapSelection = MapSelector.MapA;
            DogFightGame.TheMultiPlayerMode = MutliplayerState.Single;
            State = GameState.MainPage;
            Tap((Rectangle)Field("PlayButtonRect"));
            // The result is not checked. If calibration takes more than about five seconds, the
            // test goes on anyway.
            Until(() => (bool)Field("SensorCalibrated"));
            Tap((Rectangle)Field("CalibratedButtonRect"));
            // The mission starts on a random airbase: the tests use the first, where a crash respawns
            DogFightGame.ThePlayer.ReInitialisePosition(DogFightGame.AirBaseList[0].Position, DogFightGame.AirBaseList[0].Orientation + Math.PI);
        }

        // Another phone on the same network
        public void Send(string Message)
        {
            using (UdpClient OtherPhone = new UdpClient())
            {
                byte[] Packet = Encoding.UTF8.GetBytes(Message);
                // A new client is made for each message and disposed of after it is sent.
                OtherPhone.Send(Packet, Packet.Length, new IPEndPoint(IPAddress.Parse("224.109.108.107"), 3007));
            }
        }

        public List<ScoreItem> Scores(ScoreManager Manager)
        {
            return (List<ScoreItem>)Field(Manager, "TheScoresList");
        }

        public void ClearScores()
        {
            typeof(ScoreManager).GetMethod("ClearScoreList", Private).Invoke(DogFightGame.TheScoreManager, null);
        }

        /// <summary>
        /// Nothing to release: the game lives for the whole run of the collection.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// xUnit builds one PhoneFixture for all classes marked [Collection("Phone")].
    /// </summary>
    [CollectionDefinition("Phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture>
    {
    }
}
