/*
 * A particle that fades and shrinks; it is created dead and brought to life by Init.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using DeRail_2D;
using DeRail_2D.Components;
using DeRail_2D.Components.Objects.Particles;

namespace JumpnBounce.ParticleSystems
{
    public class EnemyParticle : Particle
    {
        public EnemyParticle(ParticleSystem System, Vector2 position)
            : base(System, position, true)
        {
            Kill();
        }

        public EnemyParticle(ParticleSystem System)
            : base(System, Vector2.Zero, true)
        {
            Kill();
        }

        public void Init(Vector2 position)
        {
            Position = position;
            Time = 0;
            Alpha = 0.8f;
            Scale = 0.45f;
            // Random starting angle between 0 and 6.28 radians, roughly one full turn.
            Rotation = (float)Random.NextDouble() * 6.28f;
            Alive = true;
        }

        public override void Update(float deltaT)
        {
            base.Update(deltaT);
            if (Alive)
            {
                // Both values drop by 0.2 per second. Scale falls from 0.45 past zero after 2.25
                // s, before alpha falls from 0.8 at 4 s, so scale sets the lifetime.
                Scale -= 0.2f * deltaT;
                Alpha -= 0.2f * deltaT;
                if (Alpha < 0 || Scale < 0)
                    Kill();
            }
        }
    }
}
