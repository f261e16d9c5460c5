/*
 * A ring buffer of ten splat particles. The constructor fills the pool and stores the instance in
 * a static field, and GetSystem hands it out. Each Splat call reuses the next particle in turn,
 * wrapping back to the first, so an eleventh splat restarts the oldest one.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using DeRail_2D.Components.Objects;
using Sprites;
using JumpnBounce.Statics;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Objects.Particles;
#endregion

namespace JumpnBounce.ParticleSystems
{
    public class SplatPS : ParticleSystem
    {
        /// <summary>
        /// Holds the most recently constructed SplatPS. It stays null until one has been built.
        /// </summary>
        static SplatPS System;
        
        int index = 0;
        #region Static Functions

        public static SplatPS GetSystem()
        {
            return System;
        }

        #endregion

        public SplatPS(GraphicsDevice gd, Effect effect, Texture2D texture)
            :base(gd, effect, texture, Vector2.Zero, 10)
        {
            for(int c = 0; c < 10; c++)
            {
                Particles.Add(new SplatParticle(this));
            }
            System = this;
        }

        public override void Register(ObjectManager objectmanager)
        {
            base.Register(objectmanager);
            GameState.Current.GetDrawManager("ParticleDrawManager").Subscribe(this);
            GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);
        }

        public void Splat(Vector2 pos)
        {
            // The Y coordinate is negated before the particle is placed.
            pos = new Vector2(pos.X, -pos.Y);
            ((SplatParticle)Particles[index++]).Init(pos);
            // Wrapping the index keeps it within the pool of ten.
            if (index >= Particles.Count)
            {
                index = 0;
            }
            // Called after each Init so the system takes note of the newly live particle.
            ActivatedParticles();
        }
    }
}
