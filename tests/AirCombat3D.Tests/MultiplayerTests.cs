using Microsoft.Xna.Framework.Content;
using Xunit;
using static AirCombat3D.DogFightGame;

namespace AirCombat3D.Tests
{
    /// <summary>
    /// One PhoneFixture is shared by every class in this collection, and xUnit runs them one at a
    /// time, so each test must leave the shared game statics as it found them.
    /// </summary>
    [Collection("Phone")]
    public class MultiplayerTests(PhoneFixture Phone)
    {
        EnemyPlayer Other;

        // A multiplayer mission against one other phone, flying
        void StartAgainstAnotherPhone()
        {
            Phone.StartMission();
            Other = new EnemyPlayer("Plr Test");
            Other.Load((ContentManager)Phone.Field("GameContentManager"));
            Other.SetAlive();
            EnemyPlayerList.Add(Other);
            TheMultiPlayerMode = MutliplayerState.PlayingMultiPlayer;
            Phone.Call("ReLoadMissionObjects");
            ThePlayer.ThePlayerStatus = PlayerStatus.InFlight;
            ThePlayer.Position.Y += 10f;
        }

        /// <summary>
        /// Puts the shared statics back to single player at the main page, so later tests in the
        /// collection start clean.
        /// </summary>
        void Leave()
        {
            TheMultiPlayerMode = MutliplayerState.Single;
            EnemyPlayerList.Clear();
            ThePlayer.ThePlayerStatus = PlayerStatus.AirstripGrounded;
            Phone.State = GameState.MainPage;
        }

        [Fact]
        public void ShotsAndKillsFromAnotherPhoneReachTheMission()
        {
            StartAgainstAnotherPhone();
            // A shot at someone else, then one at us
            Phone.Send("Fire,Plr Test,Plr Nobody,Rocket,");
            Phone.Send("Fire,Plr Test," + OwnName + ",Rocket,");
            Assert.True(Phone.Until(() => ThePlayer.Health < 50));
            // The shot at "Plr Nobody" does no harm, so one rocket is counted. With a competency
            // of 0.7: 50 - (int)8.4 = 42.
            Assert.Equal(50 - (int)(12 * PlayerCompetency), ThePlayer.Health);
            // The other phone posts its death twice, in the reply to the shot and from its own loop; then a health post to wait for
            Phone.Send("Event,Plr Test,Killed,");
            Phone.Send("Event,Plr Test,Killed,");
            Phone.Send("Event,Plr Test,Health,7,");
            Assert.True(Phone.Until(() => Other.Health == 7));
            // The second Killed post must not count twice: one target, none left.
            Assert.Equal(0, NbrTargetsLeft);
            Assert.False(Other.IsAlive);
            Assert.Equal(1, TheScoreManager.NbrTargets);
            Leave();
        }
    }
}
