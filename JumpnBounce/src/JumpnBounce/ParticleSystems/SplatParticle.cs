/*
 * A pooled splat particle. Init makes it fully opaque and alive, and each update lowers its alpha
 * at a fixed rate until it goes below zero and the particle is killed.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components;
using DeRail_2D.Components.Objects.Particles;
using JumpnBounce.Statics;
#endregion

namespace JumpnBounce.ParticleSystems
{
    public class SplatParticle : Particle
    {
        float alphaVel = .1f;
        public SplatParticle(ParticleSystem System, Vector2 position)
            :base(System, position, true)
        {
            Kill();
        }

        public SplatParticle(ParticleSystem System)
            : base(System, Vector2.Zero, true)
        {
            //Time to live
            alphaVel = 1.0f / GlobalSettings.Instance.SplatFadeTime;
            Kill();
        }

        
        
        public void Init(Vector2 position)
        {
            // A reused particle gets its alpha reset to 1 here, so its fade starts over from fully
            // opaque.
            Position = position;
            Time = 0;
            Alpha = 1.0f;
            Scale = 1;
            Alive = true;
        }

        public override void Update(float deltaT)
        {
            base.Update(deltaT);
            //Only if alive
            if (!Alive)
                return;
            // Scale is never changed here, so alpha alone decides when the particle dies.
            this.Alpha -= alphaVel * deltaT;
            if (Alpha < 0 || Scale < 0)
            {
                Kill();
            }
        }
    }
}
