/*
 * Checks the lobby against another phone faked with UDP messages from the fixture. The phone is
 * listed, and a tap ticks it. Play Mission does nothing until that phone names us. Then the
 * mission starts in multiplayer with that phone as its only target.
 */
using Microsoft.Xna.Framework;
using Xunit;
using static AirCombat3D.DogFightGame;

namespace AirCombat3D.Tests
{
    [Collection("Phone")]
    public class LobbyTests(PhoneFixture Phone)
    {
        [Fact]
        public void AnotherPhoneIsListedTickedShownReadyAndStartsTheMission()
        {
            Phone.State = GameState.MainPage;
            TheMapSelection = MapSelector.MapA;
            Phone.Tap((Rectangle)Phone.Field("LobbyButtonRect"));
            Assert.Equal(GameState.LobbyPage, Phone.State);
            Rectangle PlayMission = (Rectangle)PhoneFixture.Field(Phone.Game.TheLobbyPage, "PlayMissionBox");
            // A lobby message with the sender's name and map, and none of its four slots naming
            // us.
            Phone.Send("Lobby,Plr Test,MapA,Plr00,Plr00,Plr00,Plr00");
            Assert.True(Phone.Until(() => EnemyPlayerList.Count == 1));
            EnemyPlayer Other = EnemyPlayerList[0];
            Assert.Equal("Plr Test", Other.Name);
            // Where the first listed player's tick box sits on the lobby page.
            Phone.Tap(585, 355);
            Assert.True(Other.OwnPlayerAccepted);
            // Not ready yet: no mission
            Phone.Tap(PlayMission);
            Assert.Equal(GameState.LobbyPage, Phone.State);
            // This time one slot holds OwnName, which marks the other phone as ready.
            Phone.Send("Lobby,Plr Test,MapA," + OwnName + ",Plr00,Plr00,Plr00");
            Assert.True(Phone.Until(() => Other.EnemyReady));
            Phone.Tap(PlayMission);
            Assert.Equal(GameState.Calibrating, Phone.State);
            Assert.Equal(MutliplayerState.PlayingMultiPlayer, TheMultiPlayerMode);
            Assert.True(Other.IsAlive);
            Assert.Equal(1, NbrTargetsLeft);
            // The mode, players list and page are static or shared, so they are put back for later
            // tests.
            TheMultiPlayerMode = MutliplayerState.Single;
            EnemyPlayerList.Clear();
            Phone.State = GameState.MainPage;
        }
    }
}
