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
            // Far past either end the page stays there, within the one drag step that it takes to notice
            for (int Ctr = 0; Ctr < 4; Ctr++)
            {
                Phone.Drag(640, 650, -50, 10);
            }
            Assert.InRange(PagePosition(), -1300f, -1250f);
            for (int Ctr = 0; Ctr < 4; Ctr++)
            {
                Phone.Drag(640, 100, 50, 10);
            }
            Assert.InRange(PagePosition(), 0f, 50f);
            Phone.State = GameState.MainPage;
        }
    }
}
