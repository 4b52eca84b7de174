/*
 * Exercises single-player missions on Easy and map A, starting from the first airbase. The tests
 * cover the Play and calibration path, the throttle, take-off and landing, and crashing and
 * respawning. They also cover rockets and the gun against the first ground site, ending a mission
 * in failure or success, and how options and maps change what loads. Some tests run whole frames
 * through PhoneFixture. Others call Hold and then call the player and airbase methods directly.
 */
using Microsoft.Xna.Framework;
using Xunit;
using static AirCombat3D.DogFightGame;

namespace AirCombat3D.Tests
{
    [Collection("Phone")]
    public class MissionTests(PhoneFixture Phone)
    {
        // A mission loaded, its loop stopped so that the test alone moves the player
        void Hold()
        {
            Phone.StartMission();
            Phone.State = GameState.MainPage;
        }

        /// <summary>
        /// Each step sets the pitch, moves the player and checks the first airbase's take-off
        /// rules.
        /// </summary>
        static void Roll(double Pitch, int Frames)
        {
            for (int Ctr = 0; Ctr < Frames; Ctr++)
            {
                ThePlayer.Pitch = Pitch;
                ThePlayer.UpdatePlayerPosition();
                AirBaseList[0].ReviewTakeOffConditions();
            }
        }

        /// <summary>
        /// Speed stays fixed and the player is not moved, so only the landing check runs,
        /// repeatedly, from one spot.
        /// </summary>
        static void Approach(double Speed, int Frames)
        {
            ThePlayer.Speed = Speed;
            for (int Ctr = 0; Ctr < Frames; Ctr++)
            {
                AirBaseList[0].ReviewLandingConditions();
            }
        }

        [Fact]
        public void PlayCalibrateContinueThenTheThrottleSetsTheSpeed()
        {
            Phone.State = GameState.MainPage;
            Phone.Tap((Rectangle)Phone.Field("PlayButtonRect"));
            Assert.Equal(GameState.Calibrating, Phone.State);
            // Calibration finishes on its own over frames, so the test waits for it with Until.
            Assert.True(Phone.Until(() => (bool)Phone.Field("SensorCalibrated")));
            Phone.Tap((Rectangle)Phone.Field("CalibratedButtonRect"));
            Assert.Equal(GameState.Playing, Phone.State);
            Assert.Equal(PlayerStatus.AirstripGrounded, ThePlayer.ThePlayerStatus);
            // Throttle at 5 of 6, a fifth of it on the runway
            Phone.Tap(1150, 250);
            // Compared as doubles to six decimal places.
            Assert.Equal(1.0, ThePlayer.ReferenceSpeed, 6);
            Phone.Frames(50);
            // After 50 frames the speed has risen past half of the reference speed of 1.0.
            Assert.True(ThePlayer.Speed > 0.5);
            Phone.State = GameState.MainPage;
        }

        [Fact]
        public void TakeOffNeedsTheNoseUpAtSpeedOnTheRunway()
        {
            Hold();
            ThePlayer.Speed = 1.0;
            ThePlayer.SetReferenceSpeed(1.0);
            Roll(0.0, 60);
            // A minute's worth of level rolling at speed is not enough to lift off.
            Assert.Equal(PlayerStatus.AirstripGrounded, ThePlayer.ThePlayerStatus);
            Roll(0.1, 51);
            // With the nose up at 0.1, 51 frames are enough to become airborne.
            Assert.Equal(PlayerStatus.InFlight, ThePlayer.ThePlayerStatus);
            Assert.Equal(5.0, ThePlayer.ReferenceSpeed);
            float Height = ThePlayer.Position.Y;
            ThePlayer.UpdatePlayerPosition();
            Assert.True(ThePlayer.Position.Y > Height);
            // Hold left the mission without resetting the player, so the status is put back for
            // later tests.
            ThePlayer.ThePlayerStatus = PlayerStatus.AirstripGrounded;
        }

        [Fact]
        public void LeavingTheRunwayCrashesAndRespawnsOnItAfter250Frames()
        {
            Phone.StartMission();
            // The expected health after the crash, with 35 scaled by PlayerCompetency and
            // truncated; for example, at 0.5 the player loses 17.
            int Health = ThePlayer.Health - (int)(35f * PlayerCompetency);
            // Five units sideways is off the runway.
            ThePlayer.Position.X += 5f;
            Phone.Frames(1);
            Assert.Equal(PlayerStatus.Crashed, ThePlayer.ThePlayerStatus);
            Assert.Equal(Health, ThePlayer.Health);
            Phone.Frames(250);
            Assert.Equal(PlayerStatus.Crashed, ThePlayer.ThePlayerStatus);
            // The player is still crashed after 250 frames and respawns on the next frame.
            Phone.Frames(1);
            Assert.Equal(PlayerStatus.AirstripGrounded, ThePlayer.ThePlayerStatus);
            // The player's Z is the negated Z of the airbase, as in
            // MissionsStartOnEachOfTheMapsAirbases.
            Assert.Equal(new Vector2(AirBaseList[0].Position.X, -AirBaseList[0].Position.Z), new Vector2(ThePlayer.Position.X, ThePlayer.Position.Z));
            Phone.State = GameState.MainPage;
        }

        [Fact]
        public void LandingLowSlowAndAlignedHealsAndRearms()
        {
            Hold();
            ThePlayer.ThePlayerStatus = PlayerStatus.InFlight;
            ThePlayer.Health = 20;
            TheWeaponSystem.NbrRockets = 0;
            // 10 along the runway, 3 above it, heading down it
            ThePlayer.Position.Z -= 10f;
            ThePlayer.Altitude = 3.0;
            // At speed 3 the approach is too fast, and 100 checks never land.
            Approach(3.0, 100);
            Assert.Equal(PlayerStatus.InFlight, ThePlayer.ThePlayerStatus);
            Approach(1.0, 90);
            Assert.Equal(PlayerStatus.InFlight, ThePlayer.ThePlayerStatus);
            // At speed 1 the landing comes on the 91st check and not the 90th.
            Approach(1.0, 1);
            Assert.Equal(PlayerStatus.AirstripGrounded, ThePlayer.ThePlayerStatus);
            Assert.Equal(50, ThePlayer.Health);
            Assert.Equal(WeaponSystem.MaxRockets, TheWeaponSystem.NbrRockets);
        }

        [Fact]
        public void ARocketHitsOnceAfterItsFlightTheGunAtOnce()
        {
            Phone.StartMission();
            EnemySite Site = EnemySiteList[0];
            Rectangle Fire = (Rectangle)Phone.Field("CommandButtonRect");
            // Nothing engaged, nothing fired
            Phone.Tap(Fire);
            Assert.Equal(WeaponSystem.MaxRockets, TheWeaponSystem.NbrRockets);
            // Engages site 0 by setting the private field, as no site was engaged before.
            Phone.SetField("TheCurrentlyEngagedSiteId", 0);
            Phone.Tap(Fire);
            Assert.Equal(WeaponSystem.MaxRockets - 1, TheWeaponSystem.NbrRockets);
            // With Tap's own two frames, this makes RocketFlightTime minus one frames since
            // firing; for example, at 30 the hit is still one frame away.
            Phone.Frames(WeaponSystem.RocketFlightTime - 3);
            Assert.Equal(50, Site.Health);
            Phone.Frames(1);
            // The rocket takes 20 health on its single hit.
            Assert.Equal(30, Site.Health);
            Phone.Frames(40);
            // The rocket does not hit again over the next 40 frames.
            Assert.Equal(30, Site.Health);
            TheWeaponSystem.NbrRockets = 0;
            TheWeaponSystem.ReviewTargetCount();
            Phone.Tap(Fire);
            // With no rockets, the gun fires instead, and its hit of 2 lands at once.
            Assert.Equal(28, Site.Health);
            Phone.State = GameState.MainPage;
        }

        [Fact]
        public void AGroundSiteGoesDownOnceWhateverHitsItAfter()
        {
            Hold();
            int TargetsLeft = NbrTargetsLeft;
            EnemySiteList[0].Health = 2;
            EnemySiteList[0].TakeHit();
            EnemySiteList[0].TakeHit();
            // Two hits from a health of 2 take only one target off the count.
            Assert.Equal(TargetsLeft - 1, NbrTargetsLeft);
        }

        [Fact]
        public void LosingOrWinningEndsTheMissionOnItsScreenWithAScore()
        {
            Phone.StartMission();
            Phone.ClearScores();
            // The score list is cleared and the target count taken again, so the first entry is
            // this mission's.
            TheScoreManager.UpdateTargetCount();
            ThePlayer.Health = 0;
            Phone.Frames(1);
            Assert.Equal(GameState.MissionFailedScreen, Phone.State);
            ScoreItem Score = Phone.Scores(TheScoreManager)[0];
            Assert.Equal("Easy:  Day Light Tkr Off 1 Tgts 4", Score.Narrative + Score.FinalScore);
            // The failure screen goes back to the main page by itself within the time Until
            // allows.
            Assert.True(Phone.Until(() => Phone.State == GameState.MainPage));
            Phone.StartMission();
            TheScoreManager.UpdateTargetCount();
            // No targets left ends the mission as a success on the next frame.
            NbrTargetsLeft = 0;
            Phone.Frames(1);
            Assert.Equal(GameState.MissionSuccessScreen, Phone.State);
            // Landed on a cleared map: 1.5 times
            Assert.Equal(12, Phone.Scores(TheScoreManager)[0].FinalScore);
            Phone.State = GameState.MainPage;
        }

        [Fact]
        public void TheChosenOptionsChangeTheMission()
        {
            Phone.State = GameState.MainPage;
            TheMapSelection = MapSelector.MapA;
            TheGameDifficulty = GameDifficulty.Easy;
            // Reloads the mission objects directly, with no frame run.
            Phone.Call("ReLoadMissionObjects");
            int Enemies = EnemyAircraftList.Count + EnemySiteList.Count;
            // Easy on map A has 4 targets, and Hard has 10.
            Assert.Equal(4, NbrTargetsLeft);
            TheGameDifficulty = GameDifficulty.Hard;
            Phone.Call("ReLoadMissionObjects");
            Assert.True(EnemyAircraftList.Count + EnemySiteList.Count > Enemies);
            Assert.Equal(10, NbrTargetsLeft);
            TheMapSelection = MapSelector.MapC;
            Phone.Call("ReLoadMissionObjects");
            // Map C has three airbases.
            Assert.Equal(3, AirBaseList.Count);
            TheMapSelection = MapSelector.MapA;
            TheGameDifficulty = GameDifficulty.Easy;
        }

        [Fact]
        public void MissionsStartOnEachOfTheMapsAirbases()
        {
            Phone.State = GameState.MainPage;
            TheMapSelection = MapSelector.MapC;
            bool[] Started = new bool[3];
            for (int Ctr = 0; Ctr < 40; Ctr++)
            {
                Phone.Call("ReLoadMissionObjects");
                // A start on no airbase gives -1, and the indexing then throws, failing the test.
                int Base = AirBaseList.FindIndex(AirBase => AirBase.Position.X == ThePlayer.Position.X && AirBase.Position.Z == -ThePlayer.Position.Z);
                Started[Base] = true;
            }
            // Map A is put back before the assert, so a failure does not leave map C for other
            // tests.
            TheMapSelection = MapSelector.MapA;
            Assert.All(Started, Assert.True);
        }
    }
}
