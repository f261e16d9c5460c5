/*
 * Base class for collectables: a 32x32 particle-physics body that checks collisions only near the
 * screen. It reacts once, to the first PlayerObject that touches it, and then hides itself.
 * Subclasses add their effect by overriding OnPickup and calling the base, which starts the
 * player's pickup animation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D;
using DeRail_2D.Components;
using Sprites;
using DeRail_2D.Components.Update;
using DeRail_2D.Components.Draw;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Sound;
using DeRail_2D.Components.GameStates;
using JumpnBounce.Interfaces;
namespace JumpnBounce.Objects.Pickups
{
	public class Pickup: AnimatedObject, IMakeEnemyTurn
	{
        public bool DrawEnabled = true;

        public bool Enabled { get; set; }
        
        public Pickup(Vector2 position, Sprite sprite, String animation)
			: base(position, sprite, animation)
		{
            Bounds.X = 0;
            Bounds.Y = 0;
            Bounds.Width = 32;
            Bounds.Height = 32;

            Enabled = true;

            Mass = 1;

            physicsTypes.Add(PhysicsTypes.Particle);
            collisionTypes.Add(CollisionTypes.Big);
            collisionTypes.Add(CollisionTypes.Event);
            collisionTypes.Add(CollisionTypes.Small);
            collisionTypes.Add(CollisionTypes.Solid);
		}

        public override void Register(ObjectManager objectmanager)
        {
			// Subscribes to the current state's BasicDrawManager and BasicUpdateManager before
			// base registration, so the state must provide managers with those names.
			GameState.Current.GetDrawManager("BasicDrawManager").Subscribe(this);
			GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);
			base.Register(objectmanager);
		}

        int numupdates = 0;

        public override void UpdateLogic(GameTime gameTime)
        {
            // Collision checks run only while the position lies within the view grown by 200 units
            // on every side. Example: a view of (0,0,1280,720) with ViewPort.Position (1000,0)
            // covers x from 800 to 2480 and y from -200 to 920.
            Rectangle viewport = ViewPort.View;
            viewport.X += (int)ViewPort.Position.X - 200;
            viewport.Y += (int)ViewPort.Position.Y - 200;
            viewport.Width += 400;
            viewport.Height += 400;
            if (viewport.Contains((int)Position.X, (int)Position.Y))
            {
                ObjectManager.CollisionCheck(this, ref Position, ref Velocity);
            }
            // UpdateNode runs only on the first two updates and is not called again afterwards.
            if (numupdates < 2)
            {
                numupdates++;
                UpdateNode();
            }
		}

        public virtual void OnPickup()
        {
            PlayerObject.StartPickupAnimation();
        }

        public override void OnCollide(DeRailObject obj, Vector2 me_v1, Vector2 me_v2, Vector2 other_v1, Vector2 other_v2)
        {
            // Once disabled, later contacts return early and skip the base collision handling as
            // well. Both flags are cleared before OnPickup, so any further contact stops at this
            // check.
            if (!Enabled)
                return;
            if (obj is PlayerObject)
            {
                Enabled = false;
                DrawEnabled = false;
                OnPickup();
            }
            base.OnCollide(obj, me_v1, me_v2, other_v1, other_v2);
        }

        public override void Draw(GameTime gameTime)
        {
            if (DrawEnabled)
                base.Draw(gameTime);
        }
    }
}
