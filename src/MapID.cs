namespace AirCombat3D
{
    //The heightmap the terrain loads
    public enum MapID
    {
        /// <summary>
        /// MapA is the first member, so it is the default value of MapID.
        /// </summary>
        MapA,
        MapB,
        MapC,
        MapD
    }
}
