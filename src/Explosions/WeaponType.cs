namespace AirCombat3D.Explosions
{
    //The player's and the enemies' weapons
    public enum WeaponType
    {
        /// <summary>
        /// EnemySite.TakeHit reads this value. Rocket costs 20 health, MachineGun 2, and None
        /// nothing.
        /// </summary>
        None,
        MachineGun,
        Rocket
    }
}
