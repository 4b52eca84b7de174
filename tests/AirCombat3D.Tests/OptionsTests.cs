/*
 * Checks the options page. Taps there set the difficulty, environment, map, sound and HUD tracker.
 * Night dims the terrain's diffuse colour to 0.1, and Daylight brings it back to 1. A drag scrolls
 * the page, and later taps land on the moved boxes. Restore puts every changed static setting back
 * to the values other tests start from.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using static AirCombat3D.DogFightGame;

namespace AirCombat3D.Tests
{
    [Collection("Phone")]
    public class OptionsTests(PhoneFixture Phone)
    {
        /// <summary>
        /// These settings are static and the game is shared through PhoneFixture, so each test ends
        /// by resetting them.
        /// </summary>
        void Restore()
        {
            TheGameDifficulty = GameDifficulty.Easy;
            TheEnvironment = EnvironmentalConditions.Daylight;
            TheMapSelection = MapSelector.MapA;
            SoundsEnabled = true;
            HUDTrackerOn = false;
            Phone.State = GameState.MainPage;
        }

        Vector3 TerrainColour()
        {
            // Reads the diffuse colour of the terrain grid's private BasicEffect, which is how the
            // environment setting shows on the terrain.
            return ((BasicEffect)PhoneFixture.Field(Phone.Field("TheTerrainGrid"), "TheBasicEffect")).DiffuseColor;
        }

        [Fact]
        public void TapsChangeTheSettings()
        {
            Phone.State = GameState.MainPage;
            Phone.Tap((Rectangle)Phone.Field("OptionsButtonRect"));
            Assert.Equal(GameState.OptionsPage, Phone.State);
            Phone.Tap(315, 330);
            Phone.Tap(315, 625);
            Phone.Tap(710, 315);
            Phone.Tap(710, 545);
            Phone.Tap(710, 635);
            // The five taps above together give Hard, Night, map C, sound off and the tracker on.
            Assert.Equal(GameDifficulty.Hard, TheGameDifficulty);
            Assert.Equal(EnvironmentalConditions.Night, TheEnvironment);
            Assert.Equal(MapSelector.MapC, TheMapSelection);
            Assert.False(SoundsEnabled);
            Assert.True(HUDTrackerOn);
            // Night dims the terrain to 0.1 on each colour channel.
            Assert.Equal(new Vector3(0.1f), TerrainColour());
            // Daylight lights the terrain fully again
            Phone.Tap(315, 490);
            Assert.Equal(EnvironmentalConditions.Daylight, TheEnvironment);
            Assert.Equal(Vector3.One, TerrainColour());
            Restore();
        }

        [Fact]
        public void DragScrollsThePageAndLaterTapsFollowIt()
        {
            Phone.State = GameState.OptionsPage;
            Phone.Drag(640, 600, -50, 3);
            // Hard's box, scrolled up 150, is where Easy's was
            Phone.Tap(315, 180);
            // After the 150 upward scroll, a tap at Easy's old position picks Hard.
            Assert.Equal(GameDifficulty.Hard, TheGameDifficulty);
            Phone.Drag(640, 200, 50, 3);
            // Dragging 150 back down restores the layout, so the same spot picks Easy again.
            Phone.Tap(315, 180);
            Assert.Equal(GameDifficulty.Easy, TheGameDifficulty);
            Restore();
        }
    }
}
