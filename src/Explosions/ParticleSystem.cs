/*
 * Draws screen-space explosion bursts kept in one fixed ring of particles. A Create call picks a
 * size, and AddBurst writes that many particles with random direction, speed, life and scale into
 * the next ring slots, overwriting the oldest when the ring is full. Update moves, slows and ages
 * every live particle. Draw renders the live ones with fading colour and growing scale, using the
 * subclass's texture and blend state. All three methods share the particle array under one lock.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AirCombat3D.Explosions
{
    //Bursts of sprites on the screen: each burst starts at a screen point, its particles fly out, grow, fade and expire
    public abstract class ParticleSystem : DrawableGameComponent
    {
        //Per burst size: tiny, small, large, very large
        static readonly int[] BurstParticles = { 5, 10, 20, 40 };
        /// <summary>
        /// Indexed by the same size number as BurstParticles. A particle's speed is 20% to 100% of
        /// its entry, so a large burst flies at 28 to 140 pixels per second.
        /// </summary>
        static readonly float[] BurstSpeed = { 40f, 80f, 140f, 220f };
        static readonly float[] BurstScale = { 0.4f, 0.7f, 1.1f, 1.8f };

        struct Particle
        {
            public Vector2 Position;
            public Vector2 Velocity;
            public float Age;
            public float Life;
            public float Scale;
            public float Rotation;
        }

        Particle[] Particles;
        int NextParticle;
        Texture2D ParticleTXT;
        string TextureName;
        BlendState TheBlendState;
        float MinLife;
        float MaxLife;
        float Growth;                     //How much a particle grows over its life

        protected ParticleSystem(Game TheGame, int HowManyEffects, string ATextureName, BlendState ABlendState,
                                 float AMinLife, float AMaxLife, float AGrowth) : base(TheGame)
        {
            // Room for twice the largest burst per effect: with 3 effects, 3 * 2 * 40 = 240
            // particles.
            Particles = new Particle[Math.Max(1, HowManyEffects) * 2 * BurstParticles[3]];
            for (int Ctr = 0; Ctr < Particles.Length; Ctr++)
            {
                // Age equal to Life marks a slot as dead, so nothing is moved or drawn before the
                // first burst.
                Particles[Ctr].Age = Particles[Ctr].Life = 1f;
            }
            TextureName = ATextureName;
            TheBlendState = ABlendState;
            MinLife = AMinLife;
            MaxLife = AMaxLife;
            Growth = AGrowth;
        }

        protected override void LoadContent()
        {
            ParticleTXT = Game.Content.Load<Texture2D>(TextureName);
        }

        public void CreateTinyExplosion(Vector2 Where) { AddBurst(Where, 0); }
        public void CreateSmallExplosion(Vector2 Where) { AddBurst(Where, 1); }
        public void CreateLargeExplosion(Vector2 Where) { AddBurst(Where, 2); }
        public void CreateVeryLargeExplosion(Vector2 Where) { AddBurst(Where, 3); }

        //The oldest particles make way when too many bursts overlap
        void AddBurst(Vector2 Where, int Size)
        {
            lock (Particles)
            {
                for (int Ctr = 0; Ctr < BurstParticles[Size]; Ctr++)
                {
                    float Angle = DogFightGame.RandomBetween(0f, MathHelper.TwoPi);
                    float Speed = DogFightGame.RandomBetween(0.2f, 1f) * BurstSpeed[Size];
                    Particles[NextParticle].Position = Where;
                    Particles[NextParticle].Velocity = new Vector2((float)Math.Cos(Angle), (float)Math.Sin(Angle)) * Speed;
                    Particles[NextParticle].Age = 0f;
                    Particles[NextParticle].Life = DogFightGame.RandomBetween(MinLife, MaxLife);
                    Particles[NextParticle].Scale = BurstScale[Size] * DogFightGame.RandomBetween(0.6f, 1.2f);
                    // The sprite is turned to its flight direction.
                    Particles[NextParticle].Rotation = Angle;
                    // Wraps to the start, so a new burst overwrites the oldest particles.
                    NextParticle = (NextParticle + 1) % Particles.Length;
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            float Seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            lock (Particles)
            {
                for (int Ctr = 0; Ctr < Particles.Length; Ctr++)
                {
                    if (Particles[Ctr].Age < Particles[Ctr].Life)
                    {
                        Particles[Ctr].Position += Particles[Ctr].Velocity * Seconds;
                        // Each update keeps 1 - 2t of the velocity: about 0.967 at 60 updates a
                        // second, while a step of half a second or more stops the particle.
                        Particles[Ctr].Velocity *= 1f - Math.Min(1f, 2f * Seconds);        //Air slows them down
                        Particles[Ctr].Age += Seconds;
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch TheSpriteBatch = ((DogFightGame)Game).SpritBatch;
            // Rotation and scaling are about the texture's centre.
            Vector2 Origin = new Vector2(ParticleTXT.Width / 2f, ParticleTXT.Height / 2f);
            TheSpriteBatch.Begin(SpriteSortMode.Deferred, TheBlendState);
            lock (Particles)
            {
                foreach (Particle P in Particles)
                {
                    if (P.Age < P.Life)
                    {
                        // Fraction of life used, from 0 to 1. Colour fades linearly to transparent
                        // and scale grows to 1 + Growth times its start, so smoke with growth 2.5
                        // ends 3.5 times as large.
                        float Done = P.Age / P.Life;
                        TheSpriteBatch.Draw(ParticleTXT, P.Position, null, Color.White * (1f - Done), P.Rotation, Origin,
                                            P.Scale * (1f + Growth * Done), SpriteEffects.None, 0f);
                    }
                }
            }
            TheSpriteBatch.End();
            //As the game does after its own 2D drawing
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
        }
    }
}
