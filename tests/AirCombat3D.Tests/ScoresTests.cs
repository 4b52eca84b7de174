/*
 * Drives the shared game's score manager through whole missions and checks the saved top-five
 * list, its narratives and dates, the player competency, and the clear button. Review replays a
 * mission's target count, Restarted reads the list back through a new manager, and TapClear taps
 * the button from the scores page. All three act on static game state shared by the Phone
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;
using static AirCombat3D.DogFightGame;

namespace AirCombat3D.Tests
{
    [Collection("Phone")]
    public class ScoresTests(PhoneFixture Phone)
    {
        static void Review(int Targets, bool LandedSafely)
        {
            // Clearing first keeps the previous mission's target count out of this one.
            TheScoreManager.ClearCurrentScore();
            for (int Ctr = 0; Ctr < Targets; Ctr++)
            {
                TheScoreManager.UpdateTargetCount();
            }
            TheScoreManager.ReviewFinalScore(LandedSafely);
        }

        // The list as the game reads it when it starts again
        List<ScoreItem> Restarted()
        {
            ScoreManager Manager = new ScoreManager();
            Manager.RecoverScoresList();
            return Phone.Scores(Manager);
        }

        void TapClear()
        {
            // The tap lands on the clear button only with the scores page current; MainPage is
            // restored because other tests in the collection expect to start there.
            Phone.State = GameState.ScoresPage;
            Phone.Tap((Rectangle)PhoneFixture.Field(TheScoreManager, "ClearButtonRect"));
            Phone.State = GameState.MainPage;
        }

        [Fact]
        public void FinalScoresTellTheMissionAndKeepTheBestFiveInOrder()
        {
            // Emptied so scores from other tests in the collection can't enter the top five.
            Phone.ClearScores();
            NbrTargetsLeft = 3;
            TheGameDifficulty = GameDifficulty.Hard;
            TheEnvironment = EnvironmentalConditions.Night;
            Review(2, false);
            TheGameDifficulty = GameDifficulty.Easy;
            TheEnvironment = EnvironmentalConditions.Daylight;
            HUDTrackerOn = true;
            // Easy daylight runs score 4, 8, 12, 16 and 20; with 60 already kept, the 4 falls off
            // the five.
            for (int Targets = 1; Targets <= 5; Targets++)
            {
                Review(Targets, true);
            }
            HUDTrackerOn = false;
            List<ScoreItem> Scores = Phone.Scores(TheScoreManager);
            // 2 targets x 4 x Hard 3 x Night 2.5 x no tracker 2 x not landed 0.5; then 4 a target
            Assert.Equal(new[] { 60, 20, 16, 12, 8 }, Scores.Select(Item => Item.FinalScore));
            Assert.Equal("Hard:  Night  Tkr Off 2 Tgts ", Scores[0].Narrative);
            Assert.Equal("Easy:  Day Light Tkr On 5 Tgts ", Scores[1].Narrative);
            Assert.Equal(DateTime.Today.ToShortDateString(), Scores[0].DateOfScore);
        }

        [Fact]
        public void ScoresAndCompetencyAreKeptAndClearEmptiesThem()
        {
            Review(3, true);
            float Competency = PlayerCompetency;
            // Zeroed so the later check shows that recovery restored it rather than it simply
            // staying.
            PlayerCompetency = 0f;
            Assert.Equal(Phone.Scores(TheScoreManager).Select(Item => Item.DateOfScore + Item.Narrative + Item.FinalScore),
                         Restarted().Select(Item => Item.DateOfScore + Item.Narrative + Item.FinalScore));
            Assert.Equal(Competency, PlayerCompetency);
            TapClear();
            Assert.All(Phone.Scores(TheScoreManager), Item => Assert.Equal(0, Item.FinalScore));
            Assert.Equal(0.7f, PlayerCompetency);
        }

        [Fact]
        public void ClearedScoresStayClearedAfterARestart()
        {
            Review(3, true);
            TapClear();
            List<ScoreItem> Recovered = Restarted();
            PlayerCompetency = 0.7f;
            Assert.All(Recovered, Item => Assert.Equal("Empty Slot", Item.Narrative));
        }
    }
}
