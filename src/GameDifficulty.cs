namespace AirCombat3D
{
    //Chosen on the options page
    public enum GameDifficulty
    {
        Easy,
        Medium,
        Hard
    }
}
