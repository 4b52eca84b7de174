using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AirCombat3D.Explosions
{
    //The smoke of an explosion: grows and lingers longer than the fire
    public class ExplosionSmokeParticleSystem : ParticleSystem
    {
        /// <summary>
        /// Alpha blend, lifetime 1.5 to 3 seconds, ending at 3.5 times its starting size.
        /// </summary>
        public ExplosionSmokeParticleSystem(Game TheGame, int HowManyEffects)
            : base(TheGame, HowManyEffects, "Textures\\Smoke", BlendState.AlphaBlend, 1.5f, 3.0f, 2.5f)
        {
        }
    }
}
