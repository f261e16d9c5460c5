/*
 * One player particle system holding a ring of 1000 particles. It is published through a static
 * field, so GetSystem returns the most recently constructed instance. Bounce, Trace and Spawn each
 * take the next particles in the ring, set them up for their effect and then activate the system.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DeRail_2D;
using DeRail_2D.Components;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Objects.Particles;

namespace JumpnBounce.ParticleSystems
{
    public class PlayerPS : ParticleSystem
    {
        static PlayerPS System;

        /// <summary>
        /// Points at the next particle in the ring and wraps to 0 at the end. Once more than 1000
        /// particles are requested, the oldest are reused whether alive or not.
        /// </summary>
        int index = 0;

        public static PlayerPS GetSystem() { return System; }

        public PlayerPS(GraphicsDevice gd, Effect effect, Texture2D texture)
            : base(gd, effect, texture, Vector2.Zero, 1000)
        {
            for (int i = 0; i < 1000; i++)
                Particles.Add(new PlayerParticle(this));
            System = this;
        }

        public override void Register(ObjectManager objectmanager)
        {
            base.Register(objectmanager);
            GameState.Current.GetDrawManager("BGParticleDrawManager").Subscribe(this);
            GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);
        }

        public void Bounce(Vector2 pos)
        {
            // Y is negated before the particles are set up; Bounce then takes ten particles from
            // the ring.
            pos = new Vector2(pos.X, -pos.Y);
            for (int i = 0; i < 10; i++)
            {
                ((PlayerParticle)Particles[index]).InitBounce(pos);
                if (++index >= Particles.Count)
                    index = 0;
            }
            ActivatedParticles();
        }
        public void Trace(Vector2 pos)
        {
            pos = new Vector2(pos.X, -pos.Y);
                ((PlayerParticle)Particles[index]).InitTrace(pos);
                if (++index >= Particles.Count)
                    index = 0;
            ActivatedParticles();
        }
        public void Spawn(Vector2 pos)
        {
            pos = new Vector2(pos.X, -pos.Y);
            // Radii of 10, 20 and 30, with angles stepping by 0.628 up to just under 6.28, about a
            // tenth of a turn each. This lays three rings of particles around pos.
            for (float r = 10; r < 40; r += 10)
            {
                for (float rot = 0; rot < 6.28f; rot += 0.628f)
                {
                    ((PlayerParticle)Particles[index]).InitSpawn(pos, rot, r);
                    if (++index >= Particles.Count)
                        index = 0;
                }
            }
            ActivatedParticles();
        }
    }
}
