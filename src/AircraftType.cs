namespace AirCombat3D
{
    //The kinds of enemy aircraft
    public enum AircraftType
    {
        /// <summary>
        /// TrackerReview gives Bomber its own blob; the other two share the fighter blob.
        /// </summary>
        Bomber,
        OldFighter,
        ModernFighter
    }
}
