/*
 * A pooled player particle with three behaviours, chosen by mode. InitTrace sets mode 0, a still
 * particle that shrinks. InitBounce sets mode 1, a randomly drifting particle that grows while it
 * fades. InitSpawn sets mode 2, a particle pushed outward from a point that shrinks. Each Init
 * fully sets the fields its mode depends on, and Update kills the particle once alpha or scale
 * reaches zero.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components;
using DeRail_2D.Components.Objects.Particles;
#endregion

namespace JumpnBounce.ParticleSystems
{
    public class PlayerParticle : Particle
    {
        int mode;

        public PlayerParticle(ParticleSystem System, Vector2 position)
            : base(System, position, true)
        {
            //Default to dead;
            Kill();
        }

        public PlayerParticle(ParticleSystem System)
            : base(System, Vector2.Zero, true)
        {
            Kill();
        }

        

        /// <summary>
        /// With scale 0.2 shrinking by 0.2 per second, a trace particle lives about 1 s.
        /// </summary>
        public void InitTrace(Vector2 position)
        {
            Position = position;
            //0
            mode = 0;
            Time = 0;
            Alpha = 1.0f;
            Scale = .2f;
            Alive = true;
            Velocity = Vector2.Zero;
        }

        public void InitBounce(Vector2 position)
        {
            //1
            mode = 1;
            Position = position;
            Time = 0;
            Alpha = 2.2f;
            Scale = .05f;
            // X velocity is random in the range -25 to 25 and Y velocity is random in the range 0
            // to 10, so bounce particles spread sideways.
            Velocity.X = (float)Random.NextDouble() * 50 - 25;
            Velocity.Y = (float)Random.NextDouble() * 10;
            Friction.Y = .1f;
            Friction.X = .1f;
            Alive = true;
        }

        /// <summary>
        /// rad is the angle in radians around the Z axis.
        /// </summary>
        public void InitSpawn(Vector2 position, float rad, float speed)
        {
            //2
            mode = 2;
            Time = 0;
            // Rotating (0, 4) by rad gives an offset of length 4 in that direction. The particle
            // starts at that offset from position, and its velocity is the same offset scaled by
            // speed. For example, speed 10 gives 40 units per second outward.
            Vector2 initialPos = Vector2.Transform(new Vector2(0, 4), Matrix.CreateRotationZ(rad));
            Position = position + initialPos;
            Velocity = initialPos * speed;
            Scale = .6f;
            Alpha = 1;
            Friction = new Vector2(-.5f, -.5f);
            Alive = true;
        }

        public override void Update(float deltaT)
        {
            base.Update(deltaT);
            //Only if alive
            if (!Alive)
            {                
                return;                
            }
                

            // Mode 2 starts at scale 0.6 and lives about 3 s. Mode 1 starts at alpha 2.2 and fades
            // by 2.5 per second, so it ends after about 0.88 s even though it grows.
            if (mode == 2)
            {
                Scale -= .2f * deltaT;
            }
            else if (mode == 1)
            {
                Scale += .2f * deltaT;
                Alpha -= 2.5f * deltaT;
            }
            else
            {
                Scale -= .2f * deltaT;
            }
            if (Alpha <= 0 || Scale <= 0)
            {
                // Alpha and scale are clamped to zero before the kill, so a dead particle keeps no
                // negative values.
                Alpha = 0;
                Scale = 0;                
                Kill();
            }
        }
    }
}
