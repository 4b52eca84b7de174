namespace AirCombat3D
{
    //The pages and screens the game goes through, one drawn at a time
    public enum GameState
    {
        LoadingGame,
        MainPage,
        OptionsPage,
        HelpPage,
        ScoresPage,
        AppsPage,
        LobbyPage,
        Calibrating,
        Playing,
        MissionFailedScreen,
        MissionSuccessScreen
    }
}
