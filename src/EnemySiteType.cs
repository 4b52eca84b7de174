namespace AirCombat3D
{
    //The kinds of ground target
    public enum EnemySiteType
    {
        /// <summary>
        /// Building gets radius 6 for engagement and SAMSite gets radius 4.
        /// </summary>
        Building,
        SAMSite
    }
}
