using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AirCombat3D.Explosions
{
    //The fire of an explosion: bright, quick to fade
    public class ExplosionParticleSystem : ParticleSystem
    {
        /// <summary>
        /// Additive blend, lifetime 0.5 to 1 second, ending at twice its starting size.
        /// </summary>
        public ExplosionParticleSystem(Game TheGame, int HowManyEffects)
            : base(TheGame, HowManyEffects, "Textures\\Explosion", BlendState.Additive, 0.5f, 1.0f, 1.0f)
        {
        }
    }
}
