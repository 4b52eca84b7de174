namespace AirCombat3D
{
    //What an enemy aircraft is doing
    public enum MotionBehaviour
    {
        /// <summary>
        /// NormalMotion is value zero, so it is the default behaviour.
        /// </summary>
        NormalMotion,
        Pursuit,
        Engaging
    }
}
