/*
 * Checks the phone's Back key, sent as an Escape key press through SDL. Back leaves the options
 * page, the lobby and a running mission for the main page. After a Back from a multiplayer
 * mission, or from its calibration screen, Play still starts a single-player mission with enemies.
 * The tests drive the one shared game through PhoneFixture, so the second test puts the mode and
 * page back itself.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Xunit;
using static AirCombat3D.DogFightGame;

namespace AirCombat3D.Tests
{
    /// <summary>
    /// Tests in the "Phone" collection share one PhoneFixture and so one game, and xUnit runs them
    /// one after another.
    /// </summary>
    [Collection("Phone")]
    public class BackKeyTests(PhoneFixture Phone)
    {
        delegate int PushEventFn(IntPtr Event);
        delegate void JoystickUpdateFn();

        /// <summary>
        /// Finds an SDL export in the native library MonoGame loaded, read from its non-public Sdl
        /// type as PhoneDevices does.
        /// </summary>
        static T Function<T>(string Name) where T : Delegate
        {
            IntPtr Sdl = (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null);
            return Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(Sdl, Name));
        }

        // The phone's Back key: an Escape key press as SDL delivers it, the controller's state updated, one frame
        void Back()
        {
            // SDL_KEYDOWN, pressed, scancode and key code of Escape
            int[] KeyDown = { 0x300, 0, 0, 1, 41, 27, 0, 0, 0, 0, 0, 0, 0, 0 };
            // The 14 ints fill the 56 bytes; on a little-endian machine the fourth int puts 1 in
            // byte 12 and 0 in byte 13, the repeat flag PhoneDevices checks, so the press counts
            // as a new one.
            IntPtr Event = Marshal.AllocHGlobal(56);
            Marshal.Copy(KeyDown, 0, Event, KeyDown.Length);
            // The event watch PhoneDevices added sees this pushed event and presses the virtual
            // Back button.
            Function<PushEventFn>("SDL_PushEvent")(Event);
            Marshal.FreeHGlobal(Event);
            // Updating the joysticks here puts the pressed button into the controller state before
            // the frame is run.
            Function<JoystickUpdateFn>("SDL_JoystickUpdate")();
            Phone.Frames(1);
        }

        [Fact]
        public void BackLeavesAPageTheLobbyAndAMission()
        {
            Phone.State = GameState.OptionsPage;
            Back();
            Assert.Equal(GameState.MainPage, Phone.State);
            Phone.Tap((Rectangle)Phone.Field("LobbyButtonRect"));
            Assert.Equal(MutliplayerState.LobbyWaiting, TheMultiPlayerMode);
            Back();
            Assert.Equal(GameState.MainPage, Phone.State);
            Assert.Equal(MutliplayerState.Single, TheMultiPlayerMode);
            Phone.StartMission();
            Phone.ClearScores();
            TheScoreManager.UpdateTargetCount();
            Back();
            Assert.Equal(GameState.MainPage, Phone.State);
            Assert.Equal("Easy:  Day Light Tkr Off 1 Tgts ", Phone.Scores(TheScoreManager)[0].Narrative);
        }

        [Fact]
        public void AfterBackFromAMultiplayerMissionPlayStartsASinglePlayerOne()
        {
            Phone.StartMission();
            // Switched straight to multiplayer, as a running multiplayer mission would be.
            TheMultiPlayerMode = MutliplayerState.PlayingMultiPlayer;
            Back();
            Assert.Equal(GameState.MainPage, Phone.State);
            Phone.Tap((Rectangle)Phone.Field("PlayButtonRect"));
            // Taken before the second Play, so both starts can be checked for enemies.
            int Enemies = EnemyAircraftList.Count;
            // Back on the calibration screen of a multiplayer start
            TheMultiPlayerMode = MutliplayerState.StartingMultiPlayer;
            Phone.State = GameState.LobbyPage;
            Phone.Frames(1);
            // One frame on the lobby page with a multiplayer start pending is enough to reach
            // calibration.
            Assert.Equal(GameState.Calibrating, Phone.State);
            Back();
            Assert.Equal(GameState.MainPage, Phone.State);
            Phone.Tap((Rectangle)Phone.Field("PlayButtonRect"));
            int EnemiesAfterCalibration = EnemyAircraftList.Count;
            // Restored before the asserts, so a failing assert still leaves single-player mode and
            // the main page for the next test.
            TheMultiPlayerMode = MutliplayerState.Single;
            Phone.State = GameState.MainPage;
            Assert.NotEqual(0, Enemies);
            Assert.NotEqual(0, EnemiesAfterCalibration);
        }
    }
}
