/*
 * A particle system that bursts four block pieces at a position. It reuses a fixed pool of 300
 * particles in ring order. Each instance registers itself in a static table under its id, and
 * callers fetch it from there with GetSystem. FlushAll runs Flush on every registered system.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeRail_2D.Components.Objects.Particles;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using DeRail_2D.Components.GameStates;

namespace JumpnBounce.ParticleSystems
{
    public class BreakablePS : ParticleSystem
    {
        /// <summary>
        /// Keyed by the constructor's id; Dictionary.Add throws if a second system uses an id
        /// already in the table.
        /// </summary>
        private static Dictionary<int, BreakablePS> Systems = new Dictionary<int, BreakablePS>();

        public static BreakablePS GetSystem(int sid)
        {
            // An unknown id returns null rather than throwing, so callers must check the result.
            if (!Systems.ContainsKey(sid))
            {
                return null;
            }
            return Systems[sid];
        }

        public BreakablePS(GraphicsDevice gd, Effect effect, Texture2D texture, int id)
            : base(gd, effect, texture, Vector2.Zero, 300)
        {
            // The pool size is fixed here and matches the 300 passed to the base constructor;
            // Burst never adds particles.
            for (int i = 0; i < 300; i++)
            {
                Particles.Add(new BreakableParticle(this));
            }
            Systems.Add(id, this);
        }

        public override void Register(DeRail_2D.Components.Objects.ObjectManager objectmanager)
        {
            base.Register(objectmanager);
            // Needs both the "ParticleDrawManager" and "BasicUpdateManager" in the current state.
            GameState.Current.GetDrawManager("ParticleDrawManager").Subscribe(this);
            GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);
        }

        public static void FlushAll()
        {
            foreach (KeyValuePair<int, BreakablePS> system in Systems)
            {
                system.Value.Flush();
            }
        }

        /// <summary>
        /// Next pool slot to reuse; it wraps to 0 once it reaches the pool size, overwriting the
        /// oldest particles.
        /// </summary>
        int index = 0;
        /// <summary>
        /// Y is negated before use. The four pieces start 8 units apart at offsets (4,-4), (4,-12),
        /// (12,-4) and (12,-12), each with a different pair of flags. For example, with index at
        /// 298 the burst uses slots 298, 299, 0 and 1 and leaves index at 2.
        /// </summary>
        public void Burst(Vector2 pos)
        {
            // Invert Position!
            pos = new Vector2(pos.X, -pos.Y);

            ((BreakableParticle)Particles[index++]).Init(pos + new Vector2(4, -4), true, true);
            if (index >= Particles.Count)
                index = 0;

            ((BreakableParticle)Particles[index++]).Init(pos + new Vector2(4, -12), true, false);
            if (index >= Particles.Count)
                index = 0;

            ((BreakableParticle)Particles[index++]).Init(pos + new Vector2(12, -4), false, true);
            if (index >= Particles.Count)
                index = 0;

            ((BreakableParticle)Particles[index++]).Init(pos + new Vector2(12, -12), false, false);
            if (index >= Particles.Count)
                index = 0;

            // Called after all four Init calls so the system sees the newly started particles.
            ActivatedParticles();
        }
    }
}
