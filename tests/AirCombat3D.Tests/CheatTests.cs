/*
 * Checks the double-tap cheats during a mission. A double tap at the centre changes nothing. One
 * at top centre raises health to 50 and sets Cheated. One at bottom left refills the rockets, and
 * a score reviewed afterwards says "Cheated".
 */
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;
using static AirCombat3D.DogFightGame;

namespace AirCombat3D.Tests
{
    [Collection("Phone")]
    public class CheatTests(PhoneFixture Phone)
    {
        /// <summary>
        /// Both press and release pairs go in before any frame runs, so the touch panel gets them
        /// together as one double tap, which Tap's waiting would prevent.
        /// </summary>
        void DoubleTap(int X, int Y)
        {
            for (int Ctr = 0; Ctr < 2; Ctr++)
            {
                Phone.Touch(TouchLocationState.Pressed, X, Y);
                Phone.Touch(TouchLocationState.Released, X, Y);
            }
            Phone.Frames(1);
        }

        [Fact]
        public void DoubleTapsTopCentreAndBottomLeftCheatAndTheScoreSaysSo()
        {
            Phone.StartMission();
            ThePlayer.Health = 10;
            TheWeaponSystem.NbrRockets = 0;
            // The centre of the screen, a control that must neither heal nor mark the mission as
            // cheated.
            DoubleTap(640, 360);
            Assert.Equal(10, ThePlayer.Health);
            Assert.False(Cheated);
            DoubleTap(500, 60);
            Assert.Equal(50, ThePlayer.Health);
            Assert.True(Cheated);
            DoubleTap(300, 660);
            Assert.Equal(WeaponSystem.MaxRockets, TheWeaponSystem.NbrRockets);
            Phone.ClearScores();
            TheScoreManager.ReviewFinalScore(false);
            Assert.Contains(Phone.Scores(TheScoreManager), Item => Item.Narrative.Contains("Cheated"));
            Phone.State = GameState.MainPage;
        }
    }
}
