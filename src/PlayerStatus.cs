namespace AirCombat3D
{
    //On the runway, flying or crashed
    public enum PlayerStatus
    {
        /// <summary>
        /// AirstripGrounded is value zero, and the Player constructor also starts here.
        /// </summary>
        AirstripGrounded,
        InFlight,
        Crashed
    }
}
