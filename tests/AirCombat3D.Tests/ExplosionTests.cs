/*
 * Checks the explosion particle systems, reading their private particle arrays by reflection. A
 * large burst starts 20 live particles in each system, and they spread out. The fire dies before
 * the smoke does. Overfilled fire bursts leave every slot of the array alive.
 */
using System;
using System.Linq;
using AirCombat3D.Explosions;
using Microsoft.Xna.Framework;
using Xunit;

namespace AirCombat3D.Tests
{
    [Collection("Phone")]
    public class ExplosionTests(PhoneFixture Phone)
    {
        static object[] Particles(ParticleSystem Burst)
        {
            return ((Array)PhoneFixture.Field(Burst, "Particles")).Cast<object>().ToArray();
        }

        static object Value(object Particle, string Name)
        {
            return Particle.GetType().GetField(Name).GetValue(Particle);
        }

        static int Alive(ParticleSystem Burst)
        {
            // A particle counts as alive while its Age is below its Life.
            return Particles(Burst).Count(Particle => (float)Value(Particle, "Age") < (float)Value(Particle, "Life"));
        }

        /// <summary>
        /// Steps every burst in updates of 0.1 seconds until Time is reached, updating each burst
        /// once per step.
        /// </summary>
        static void Seconds(float Time, params ParticleSystem[] Bursts)
        {
            for (float Done = 0f; Done < Time; Done += 0.1f)
            {
                foreach (ParticleSystem Burst in Bursts)
                {
                    Burst.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1)));
                }
            }
        }

        [Fact]
        public void ABurstFliesOutThenItsFireGoesBeforeItsSmoke()
        {
            ExplosionParticleSystem Fire = new ExplosionParticleSystem(Phone.Game, 1);
            ExplosionSmokeParticleSystem Smoke = new ExplosionSmokeParticleSystem(Phone.Game, 1);
            Fire.CreateLargeExplosion(new Vector2(640f, 360f));
            Smoke.CreateLargeExplosion(new Vector2(640f, 360f));
            // Before any update, every particle of the large burst is live.
            Assert.Equal(20, Alive(Fire));
            Assert.Equal(20, Alive(Smoke));
            Seconds(0.2f, Fire, Smoke);
            Assert.DoesNotContain(Particles(Fire), Particle => (Vector2)Value(Particle, "Position") == new Vector2(640f, 360f));
            Seconds(0.9f, Fire, Smoke);
            Assert.Equal(0, Alive(Fire));
            // After about 1.1 seconds all fire is gone, while the smoke is still fully alive.
            Assert.Equal(20, Alive(Smoke));
            Seconds(2f, Smoke);
            Assert.Equal(0, Alive(Smoke));
            // Bursts past the room the oldest particles had make way
            for (int Ctr = 0; Ctr < 3; Ctr++)
            {
                Fire.CreateVeryLargeExplosion(new Vector2(640f, 360f));
            }
            // Three very large bursts together fill every slot with a live particle.
            Assert.Equal(Particles(Fire).Length, Alive(Fire));
        }
    }
}
