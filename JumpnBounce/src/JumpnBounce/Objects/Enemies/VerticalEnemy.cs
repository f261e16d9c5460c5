/*
 * Runs an enemy that moves only vertically, at a speed taken from GlobalSettings, and reverses
 * when it hits an enabled turn trigger. The first instance publishes its Bounds to the shared
 * GlobalSettings.VerticalBounds, and later instances copy that value, so they share one set of
 * bounds. Its physics list is reduced to PhysicsTypes.None, so UpdateLogic sets Velocity.Y
 * directly each frame. It spawns an EnemyPS particle about every tenth of a second and draws
 * through the sprite draw manager.
 */
namespace JumpnBounce.Objects.Enemies
{
    using DeRail_2D.Components.GameStates;
    using DeRail_2D.Components.Objects;
    using DeRail_2D.Components.Objects.Particles;
    using DeRail_2D.Components.Physics;
    using global::JumpnBounce.Interfaces;
    using global::JumpnBounce.ParticleSystems;
    using global::JumpnBounce.Statics;
    using Microsoft.Xna.Framework;
    using Sprites;

    public class VerticalEnemy : Enemy, IMakeVerticalEnemyTurn
    {
        #region Properties (1)
        
        /// <summary>
        /// Also serves as the IMakeVerticalEnemyTurn flag, so other vertical enemies with it set
        /// make this one reverse in ShouldTurn and OnCollide.
        /// </summary>
        public bool Enabled { get; set; }

        #endregion Properties 

        #region Fields (2)

        /// <summary>
        /// Movement starts downward; OnCollide flips this flag.
        /// </summary>
        private bool DirectionDown = true;
        /// <summary>
        /// Starts at the threshold, so after the first frame with positive elapsed time the sum
        /// exceeds 0.1 and a particle spawns at once.
        /// </summary>
        private float particlespawn = 0.1f;

        #endregion Fields 

        #region Constructors (1)

        public VerticalEnemy(Vector2 position, Sprite sprite, string animation)
            : base(position, sprite, animation)
        {
            // A negative width is treated as not yet set: the first enemy stores its own Bounds,
            // and each later one takes that shared value.
            if (GlobalSettings.Instance.VerticalBounds.Width < 0)
            {
                GlobalSettings.Instance.VerticalBounds = Bounds;
            }
            else
            {
                Bounds = GlobalSettings.Instance.VerticalBounds;
            }
            Enabled = true;
            // Clearing before adding leaves None as the only physics type.
            base.physicsTypes.Clear();
            base.physicsTypes.Add(PhysicsTypes.None);
        }

        #endregion Constructors

        #region Methods (4)

        // Public Methods (2) 

        public override void UpdateLogic(GameTime gameTime)
        {
            if (DirectionDown)
            {
                // Positive Y is downward here; for example, Enemy2Speed 2 gives Velocity.Y = 120,
                // and the else branch gives -120.
                Velocity.Y = GlobalSettings.Instance.Enemy2Speed * 60;
            }
            else
            {
                Velocity.Y = -GlobalSettings.Instance.Enemy2Speed * 60;
            }
            // Adds real elapsed seconds, so the spawn rate doesn't depend on frame rate. Resetting
            // to 0 below drops any overshoot past 0.1.
            particlespawn += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if(particlespawn > 0.1f)
            {
                EnemyPS.GetSystem().Spawn(Position);
                particlespawn = 0;
            }
            base.UpdateLogic(gameTime);
        }

        public override void Register(ObjectManager objectmanager)
        {
            base.Register(objectmanager);
            // Registers with the base first, then subscribes for drawing in the current game
            // state.
            GameState.Current.GetDrawManager("SpriteDrawManager").Subscribe(this);
        }

        // Protected Methods (1) 

        protected override bool ShouldTurn(object obj)
        {
            // Besides the base rule, an enabled IMakeVerticalEnemyTurn object, such as another
            // vertical enemy, also counts as a turn trigger.
            return base.ShouldTurn(obj) || (obj is IMakeVerticalEnemyTurn && ((IMakeVerticalEnemyTurn)obj).Enabled);
        }

        // Overridden Methods (1) 

        /// <summary>
        /// Collision between objects occurred
        /// </summary>
        /// <param name="obj">Object collided with</param>
        /// <param name="me_v1">My velocity vector before collision as value</param>
        /// <param name="me_v2">My velocity vector after collision as pointer</param>
        /// <param name="other_v1">Other objects velocity</param>
        /// <param name="other_v2">Other objects velocity as pointer</param>
        public override void OnCollide(DeRailObject obj, Vector2 me_v1, Vector2 me_v2, Vector2 other_v1, Vector2 other_v2)
        {
            // Collisions with itself are ignored, so they can't flip the direction.
            if(obj == this)
            {
                //Should never fire, but due to a random bug, this may not be true
                return;
            }
            // An enabled IMakeEnemyTurn or IMakeVerticalEnemyTurn object reverses the direction; a
            // disabled one leaves it unchanged.
            if((obj is IMakeEnemyTurn && ((IMakeEnemyTurn)obj).Enabled) || 
                (obj is IMakeVerticalEnemyTurn && ((IMakeVerticalEnemyTurn)obj).Enabled))
            {
                DirectionDown = !DirectionDown;
            }
            base.OnCollide(obj, me_v1, me_v2, other_v1, other_v2);
        }
        #endregion Methods
    }
}
