namespace AirCombat3D
{
    //Single player, waiting in the lobby, starting or playing a multiplayer mission
    public enum MutliplayerState
    {
        /// <summary>
        /// Single is value zero, so an unset field means single player.
        /// </summary>
        Single,
        LobbyWaiting,
        StartingMultiPlayer,
        PlayingMultiPlayer
    }
}
