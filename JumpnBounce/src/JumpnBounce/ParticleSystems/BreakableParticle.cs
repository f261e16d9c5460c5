/*
 * A debris particle that flies upward with spin and falls under a constant pull until it drops
 * below -720, where it is killed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using DeRail_2D;
using DeRail_2D.Components.Objects.Particles;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Draw;

using JumpnBounce.GameStates;
using JumpnBounce.Objects;
using JumpnBounce.Objects.Pickups;

namespace JumpnBounce.ParticleSystems
{
    public class BreakableParticle : Particle
    {
        float RotationalVelocity;
        float RotationFriction = .1f;

        public BreakableParticle(ParticleSystem System, Vector2 position, bool leftspin, bool top)
            : base(System, position, true)
        {
            Init(position, leftspin, top);
        }

        /// <summary>
        /// Creates a particle that starts dead; calling Init later sets Alive and resets its time
        /// and alpha.
        /// </summary>
        public BreakableParticle(ParticleSystem System)
            : base(System, Vector2.Zero, true)
        {
            Kill();
        }

        public void Init(Vector2 position, bool leftspin, bool top)
        {
            Position = position;
            RotationalVelocity = leftspin ? -20 : 20;
            // With a pull of -800 and the kill line at -720, Y grows upward. A top piece starting
            // at 500 peaks after 0.625 s, about 156 pixels above its start.
            Velocity = new Vector2(leftspin ? -20 : 20,
                top ? 500 : 440);
            Time = 0;
            Alpha = 1;
            Alive = true;
        }

        public override void Update(float deltaT)
        {
            base.Update(deltaT);

            // base.Update may already have killed the particle; a dead one is left unchanged.
            if (!Alive)
                return;

            Rotation += RotationalVelocity * deltaT;
            // Spin decays by 10% of itself per second; for example, 20 drops to about 19.97 in a
            // 1/60 s frame.
            RotationalVelocity -= RotationalVelocity * RotationFriction * deltaT;
            Velocity += new Vector2(0, -800 * deltaT);

            if (Position.Y < -720)
                Kill();
        }
    }
}
