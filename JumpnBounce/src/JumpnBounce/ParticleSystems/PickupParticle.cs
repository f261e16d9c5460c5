/*
 * A pooled pickup particle. It is built dead and brought back to life by Init. After that, Update
 * grows its alpha quickly up past 2, then fades it until alpha or scale drops below zero and it is
 * killed.
 */
#region Using Statements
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
    public class PickupParticle : Particle
    {
        float alphaVelocity = 4.0f;
        public PickupParticle(ParticleSystem System, Vector2 position)
            : base(System, position, true)
        {
            // Both constructors kill the particle, so it is inactive until Init is called.
            Kill();
        }

        public PickupParticle(ParticleSystem System)
            : base(System, Vector2.Zero, true)
        {
            Kill();
        }

        

        
        public void Init(Vector2 position)
        {
            Position = position;
            Time = 0;
            Alpha = 0;
            Scale = .6f;
            
            Velocity = new Vector2(0, 10);
            Friction = new Vector2(-1);
            // The fade in Update sets alphaVelocity to -1, so a reused particle must have its
            // fade-in rate restored here.
            alphaVelocity = 4;
            Alive = true;
        }

        public override void Update(float deltaT)
        {
            base.Update(deltaT);
            //Only if alive
            if (!Alive)
                return;
            // Alpha rises by 4 per second and passes 2 after about 0.5 s. It then falls by 1 per
            // second and goes below 0 about 2 s later. Scale, starting at 0.6 and losing 0.1 per
            // second, would need 6 s, so alpha ends the particle first.
            Scale -= .1f * deltaT;
            Alpha += alphaVelocity * deltaT;
            if (Alpha > 2)
            {
                alphaVelocity = -1;
            }
            if (Alpha < 0 || Scale < 0)
            {
                Kill();
            }
        }
    }
}
