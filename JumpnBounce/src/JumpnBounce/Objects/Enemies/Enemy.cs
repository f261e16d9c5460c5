/*
 * Defines ground enemies that fall under gravity, move only near the screen and, during collision,
 * treat enabled IMakeEnemyTurn objects as world geometry. It also defines an invisible, motionless
 * marker that is one such object. Enemy.UpdateLogic integrates velocity and hands the result to
 * the object manager's collision check. Collide temporarily gives a turn object CT_WORLD for the
 * base collision, then restores its collision types. Every InvisibleEnemy shares one bounds
 * rectangle kept in GlobalSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using Sprites;

using DeRail_2D.Components.Objects;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Draw;
using DeRail_2D.Components.Physics;

using JumpnBounce.Interfaces;
using JumpnBounce.Statics;
using JumpnBounce.ParticleSystems;
using JumpnBounce.DrawManagers;

namespace JumpnBounce.Objects.Enemies
{
    public class Enemy : AnimatedObject
    {
        public Enemy(Vector2 position, Sprite sprite, string animation)
            : base(position, sprite, animation)
        {
            // A 16x16 box centred on Position, which is why the tile layer spawns enemies 8 pixels
            // right of and below the tile corner.
            Bounds.X = -8;
            Bounds.Y = -8;
            Bounds.Width = 16;
            Bounds.Height = 16;
            Mass = 1;

            physicsTypes.Add(PhysicsTypes.PT_GRAVITY);
            collisionTypes.Add(CollisionTypes.CT_DOWN);
            collisionTypes.Add(CollisionTypes.CT_UP);
            collisionTypes.Add(CollisionTypes.CT_NONE);
        }

        public override void Register(ObjectManager objectmanager)
        {
            GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);
            base.Register(objectmanager);
        }

        public override void UpdateLogic(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            Vector2 pos = Position;
            Vector2 vel = Velocity;

            Rectangle view = ViewPort.View;
            // Widens the visible area by 200 pixels on each side. For example, a 1280x720 view at
            // camera (1000, 0) becomes X 800, Y -200, 1680x1120. Enemies outside it keep their
            // position and velocity unchanged.
            view.X += (int)ViewPort.Position.X - 200;
            view.Y += (int)ViewPort.Position.Y - 200;
            view.Width += 400;
            view.Height += 400;

            if (view.Contains((int)Position.X, (int)Position.Y)) {
                pos += vel * dt;

                ObjectManager.CollisionCheck(this, ref pos, ref vel);

                // Any vertical speed left after collision means the enemy is not resting on
                // anything, so onGround is cleared; it is never set here.
                if (vel.Y != 0)
                    onGround = false;
            }

            Position = pos;
            Velocity = vel;

            UpdateNode();
        }

        public override void Update(GameTime gameTime)
        {
            StartUpdate();
            UpdateLogic(gameTime);
            EndUpdate();
        }

        protected virtual bool ShouldTurn(object obj)
        {
            return  obj is IMakeEnemyTurn && ((IMakeEnemyTurn)obj).Enabled;
        }

        public override void Collide(DeRailObject obj, ref Vector2 newPos, ref Vector2 newVelocity, Rectangle currBounds, ref Rectangle newBounds, Rectangle objBounds)
        {
            bool removeCollision = false;
            // CT_WORLD is added only if missing, so an object that already had it does not lose it
            // afterwards.
            if (ShouldTurn(obj) && !obj.ContainsCollisionType(StaticCollisionTypes.CT_WORLD))
            {
                removeCollision = true;
                obj.collisionTypes.Add(StaticCollisionTypes.CT_WORLD);
            }
            // For a HorizontalEnemy, CT_WORLD is removed after the base call even when it was not
            // added here. List.Remove drops only the first occurrence.
            if (obj is HorizontalEnemy)
                removeCollision = true;

            base.Collide(obj, ref newPos, ref newVelocity, currBounds, ref newBounds, objBounds);

            if (removeCollision)
            {
                obj.collisionTypes.Remove(StaticCollisionTypes.CT_WORLD);
            }
        }
    }

    public class InvisibleEnemy : Enemy, IMakeEnemyTurn
    {
        int numupdates = 0;

        public bool Enabled { get; set; }

        public InvisibleEnemy(Vector2 position)
            : base(position, null, "")
        {
            Enabled = true;
            // The first InvisibleEnemy created while the stored width is negative publishes its
            // bounds; every later one copies them.
            if (GlobalSettings.Instance.InvisibleBounds.Width < 0)
            {
                GlobalSettings.Instance.InvisibleBounds = Bounds;
            }
            else
            {
                Bounds = GlobalSettings.Instance.InvisibleBounds;
            }
        }

        protected override bool ShouldTurn(object obj)
        {
            // Invisible markers do not make each other turn.
            return !(obj is InvisibleEnemy) && base.ShouldTurn(obj);
        }

        public override void UpdateLogic(GameTime gameTime)
        {
            // Never moves; it only refreshes its node on its first two updates.
            if (numupdates < 2)
            {
                numupdates++;
                UpdateNode();
            }
        }
    }
}
