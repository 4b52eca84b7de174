namespace AirCombat3D
{
    //On the runway, flying or crashed; flying is set and read under several names
    public enum PlayerStatus
    {
        AirstripGrounded,
        InFlight,
        Crashed,
        Flying = InFlight,
        AirborneStable = InFlight
    }
}
