namespace AirCombat3D
{
    //The map chosen on the options page
    public enum MapSelector
    {
        /// <summary>
        /// These names match MapID, but it is a separate type and needs an explicit conversion.
        /// </summary>
        MapA,
        MapB,
        MapC,
        MapD
    }
}
