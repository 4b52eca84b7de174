namespace AirCombat3D
{
    //Which HUD cursor set is shown
    public enum CursorState
    {
        /// <summary>
        /// Declaration order fixes the underlying values 0 through 3.
        /// </summary>
        Grounded,
        Flying,
        Engage,
        Friend
    }
}
