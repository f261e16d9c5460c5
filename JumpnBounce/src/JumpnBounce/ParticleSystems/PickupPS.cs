/*
 * Small particle systems kept in a static table by integer id, each cycling through a pool of five
 * particles. Callers fetch a system with GetSystem and call Spawn on it, and FlushAll flushes
 * every registered system.
 */
using System;
using System.Collections.Generic;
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
    public class PickupPS : ParticleSystem
    {
        #region Statics
        /// <summary>
        /// The table is static, so systems outlive any single game state. Dictionary.Add in the
        /// constructor throws if the id is already taken.
        /// </summary>
        static Dictionary<int, PickupPS> Systems = new Dictionary<int, PickupPS>();

        public static PickupPS GetSystem(int id)
        {
            if (Systems.ContainsKey(id))
                return Systems[id];
            return null;
        }
        #endregion

        int index = 0;

        public PickupPS(GraphicsDevice gd, Effect effect, Texture2D texture, int id)
            : base(gd, effect, texture, Vector2.Zero, 5)
        {
            for (int i = 0; i < 5; i++)
                Particles.Add(new PickupParticle(this));
            Systems.Add(id, this);
        }

        public override void Register(ObjectManager objectmanager)
        {
            base.Register(objectmanager);
            GameState.Current.GetDrawManager("BGParticleDrawManager").Subscribe(this);
            GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);
        }

        public void Spawn(Vector2 pos)
        {
            // Y is negated before Init, as in PlayerPS.
            pos = new Vector2(pos.X, -pos.Y);
            ((PickupParticle)Particles[index]).Init(pos);
            // Round robin: the sixth spawn reuses the first particle even if it is still alive.
            if (++index >= Particles.Count)
                index = 0;
            ActivatedParticles();
        }

        public static void FlushAll()
        {
            foreach (KeyValuePair<int, PickupPS> kvp in Systems)
                kvp.Value.Flush();
        }
    }
}
