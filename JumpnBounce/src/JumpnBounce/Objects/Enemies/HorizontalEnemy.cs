/*
 * An enemy that walks left or right at a speed taken from GlobalSettings. It reverses when it
 * collides with an enabled turning object, and it leaves an EnemyPS particle about every tenth of
 * a second. Every instance shares one bounds rectangle stored in GlobalSettings; the first
 * instance to run the constructor creates it.
 */
using System;
using DeRail_2D.Components.Objects;
using JumpnBounce.Interfaces;
using JumpnBounce.Objects;
using Microsoft.Xna.Framework;
using JumpnBounce.Statics;
using Sprites;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Physics;
using JumpnBounce.ParticleSystems;

namespace JumpnBounce.Objects.Enemies
{
    public class HorizontalEnemy : Enemy, IMakeHorizontalEnemyTurn
    {
        public bool Enabled { get; set; }
        bool DirectionRight = true;
        float particlespawn = 0.1f;

        public HorizontalEnemy(Vector2 position, Sprite sprite, string animation)
            : base(position, sprite, animation)
        {
            // Physics types are replaced rather than added to, so the enemy is treated only as an
            // Object.
            Enabled = true;
            // Physicstypes need to be cleared
            this.physicsTypes.Clear();
            this.physicsTypes.Add(PhysicsTypes.Object);

            // Take our GlobalSettings Width, to decide on a proper Bounds!
            if (GlobalSettings.Instance.HorizontalBounds.Width < 0)
            {
                // A negative width marks HorizontalBounds as not yet set. This first instance
                // narrows its own bounds to 8 high starting at -4 and stores them, and later
                // instances copy that rectangle.
                this.Bounds.Y = -4;
                this.Bounds.Height = 8;
                GlobalSettings.Instance.HorizontalBounds = this.Bounds;
            }
            else
            {
                this.Bounds = GlobalSettings.Instance.HorizontalBounds;
            }
        }

        public override void UpdateLogic(GameTime gameTime)
        {
            // Move horizontally while spawning particles in a certain amount of time!
            if (DirectionRight)
            {
                // The setting is multiplied by 60. For example, Enemy1Speed 2 gives an X velocity
                // of 120.
                this.Velocity.X = GlobalSettings.Instance.Enemy1Speed * 60f;
            }
            else
            {
                this.Velocity.X = -GlobalSettings.Instance.Enemy1Speed * 60f;
            }

            // The timer starts at 0.1, so the first update already passes the check and spawns at
            // once. After that, a spawn happens once more than 0.1 s has built up.
            particlespawn += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (particlespawn > 0.1f)
            {
                EnemyPS.GetSystem().Spawn(this.Position);
                particlespawn = 0f;
            }

            base.UpdateLogic(gameTime);
        }

        /// <summary>
        /// Both kinds of turning object flip the direction only while their Enabled is true.
        /// Because this class is itself IMakeHorizontalEnemyTurn with Enabled set true, two of
        /// these enemies turn each other around.
        /// </summary>
        public override void OnCollide(DeRailObject obj, Vector2 me_v1, Vector2 me_v2, Vector2 other_v1, Vector2 other_v2)
        {
            // Prevent Self-Collision! ~_~
            if (obj == this)
                return;

            // We should turn back some objects ^_^ like walls, other enemies, and other objects!
            if ((obj is IMakeEnemyTurn && ((IMakeEnemyTurn)obj).Enabled) || (obj is IMakeHorizontalEnemyTurn && ((IMakeHorizontalEnemyTurn)obj).Enabled))
                DirectionRight = !DirectionRight;

            base.OnCollide(obj, me_v1, me_v2, other_v1, other_v2);
        }

        public override void Register(DeRail_2D.Components.Objects.ObjectManager objectmanager)
        {
            base.Register(objectmanager);
            // The draw subscription comes after base registration, and it relies on the current
            // state having a draw manager named "SpriteDrawManager".
            GameState.Current.GetDrawManager("SpriteDrawManager").Subscribe(this);
        }

        protected override bool ShouldTurn(object obj)
        {
            // Extends the base turn rule with enabled horizontal turners, the same test OnCollide
            // uses.
            return base.ShouldTurn(obj) || (obj is IMakeHorizontalEnemyTurn && ((IMakeHorizontalEnemyTurn)obj).Enabled);
        }
    }
}
