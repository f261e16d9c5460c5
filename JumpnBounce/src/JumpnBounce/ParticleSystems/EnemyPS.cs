/*
 * Runs a particle system with a fixed pool of 1000 EnemyParticle objects, reused in round-robin
 * order. The most recently constructed instance is kept statically and returned by GetSystem,
 * which VerticalEnemy calls to spawn particles. On registration it subscribes to the background
 * particle draw manager and the basic update manager of the current game state.
 */
namespace JumpnBounce.ParticleSystems
{
    using DeRail_2D.Components.Objects;
    using DeRail_2D.Components.Objects.Particles;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using DeRail_2D.Components.GameStates;

    public class EnemyPS : ParticleSystem
    {
        #region Fields (2) 

        /// <summary>
        /// Overwritten by each constructor call, so GetSystem returns the last system built, or
        /// null before any is built.
        /// </summary>
        private static EnemyPS System;
        
        /// <summary>
        /// Pool slot that the next Spawn reinitialises.
        /// </summary>
        private int index = 0;
        #endregion Fields 

        #region Constructors (1) 

        public EnemyPS(GraphicsDevice gd, Effect effect, Texture2D texture)
            : base(gd, effect, texture, Vector2.Zero, 1000)
        {
            // The pool is filled once here; Spawn never grows it, it only reuses these particles.
            for (int i = 0; i < 1000; i++)
            {
                Particles.Add(new EnemyParticle(this));
            }
            System = this;
        }

        #endregion Constructors 

        #region Methods (4) 

        public static EnemyPS GetSystem()
        {
            return System;
        }

        public override void Register(ObjectManager objectmanager)
        {
            base.Register(objectmanager);
            GameState.Current.GetDrawManager("BGParticleDrawManager").Subscribe(this);
            GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);
        }
        
        public void Spawn(Vector2 pos)
        {
            // The Y coordinate is negated before use; for example, (50, 200) becomes (50, -200).
            pos = new Vector2(pos.X, -pos.Y);
            ((EnemyParticle)Particles[index++]).Init(pos);
            // Wraps to slot 0 after the last slot, so the 1001st spawn reinitialises the oldest
            // particle.
            if (index >= Particles.Count)
            {
                index = 0;
            }
            base.ActivatedParticles();
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);            
        }

        #endregion Methods 
    }
}
