/*
 * Checks the shared phone fixture after start-up: the game opens on the main page at 1280 by 720,
 * and a tap there opens the scores page.
 */
using AirCombat3D;
using Xunit;

namespace AirCombat3D.Tests
{
    [Collection("Phone")]
    public class StartTests
    {
        readonly PhoneFixture Phone;

        public StartTests(PhoneFixture APhone)
        {
            Phone = APhone;
        }

        [Fact]
        public void LoadsToTheMainPageAndFillsTheScreen()
        {
            Assert.Equal(GameState.MainPage, Phone.State);
            Assert.Equal(1280, DogFightGame.DisplayWidth);
            Assert.Equal(720, DogFightGame.DisplayHeight);
        }

        [Fact]
        public void TapsOpenPagesFromTheMainPage()
        {
            Phone.State = GameState.MainPage;
            Phone.Tap(600, 600);
            Assert.Equal(GameState.ScoresPage, Phone.State);
            // Restored so later tests sharing the fixture start on the main page.
            Phone.State = GameState.MainPage;
        }
    }
}
