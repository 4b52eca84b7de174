namespace AirCombat3D
{
    //Chosen on the options page; daylight is read under several names
    public enum EnvironmentalConditions
    {
        Daylight,
        Twilight,
        Night,
        Foggy,
        DayLight = Daylight,
        Day = Daylight,
        Sunny = Daylight
    }
}
