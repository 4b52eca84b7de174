/*
 * Checks that dragging on the help page scrolls its list and that the position stops at -1250 at
 * one end and 0 at the other.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace AirCombat3D.Tests
{
    [Collection("Phone")]
    public class HelpTests(PhoneFixture Phone)
    {
        float PagePosition()
        {
            return (float)PhoneFixture.Field(Phone.Field("TheHelpPage"), "ListPagePosition");
        }

        [Fact]
        public void DragScrollsThePageAndStopsAtItsEnds()
        {
            Phone.State = GameState.MainPage;
            Phone.Tap((Rectangle)Phone.Field("HelpButtonRect"));
            Assert.Equal(GameState.HelpPage, Phone.State);
            // Dragged far past either end, the page stops at it
            for (int Ctr = 0; Ctr < 4; Ctr++)
            {
                // Each drag moves the finger 10 times by -50, 500 up in all, so four drags go 2000
                // past the start, well beyond -1250.
                Phone.Drag(640, 650, -50, 10);
            }
            Assert.Equal(-1250f, PagePosition());
            for (int Ctr = 0; Ctr < 4; Ctr++)
            {
                Phone.Drag(640, 100, 50, 10);
            }
            Assert.Equal(0f, PagePosition());
            Phone.State = GameState.MainPage;
        }
    }
}
