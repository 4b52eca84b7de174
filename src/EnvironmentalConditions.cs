namespace AirCombat3D
{
    //Chosen on the options page
    public enum EnvironmentalConditions
    {
        /// <summary>
        /// EnemySite.DrawSite picks its lighting and fog from this value.
        /// </summary>
        Daylight,
        Twilight,
        Night,
        Foggy
    }
}
