/*
 * A pickup that records the player's respawn point. When an enabled checkpoint touches a
 * PlayerObject, OnCollide disables it. OnPickup then stores the position in PuzzleRun.Current,
 * adds the checkpoint points, switches to the Checked animation and plays a sound. Collision
 * checks run only while the checkpoint is near the screen.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;

using Sprites;

using DeRail_2D.Components.Objects;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.Sound;

using JumpnBounce.Interfaces;
using JumpnBounce.Statics;
using JumpnBounce.SaveGame;

namespace JumpnBounce.Objects.Pickups
{
    public class Checkpoint : AnimatedObject, IMakeEnemyTurn
    {
        int numupdates = 0;

        public bool Enabled { get; set; }
        public bool DrawEnabled = true;

        public Checkpoint(Vector2 position, Sprite sprite)
            : base(position, sprite, "Idle")
        {
            // 16 wide and 48 tall, spanning from 32 above Position to 16 below it, with Position
            // on its left edge.
            Bounds.X = 0;
            Bounds.Y = -32;
            Bounds.Height = 48;
            Bounds.Width = 16;
            Enabled = true;
            Mass = 1;

            physicsTypes.Add(PhysicsTypes.PT_GRAVITY);
            collisionTypes.Add(CollisionTypes.CT_DOWN);
            collisionTypes.Add(CollisionTypes.CT_UP);
            collisionTypes.Add(CollisionTypes.CT_WORLD);
            collisionTypes.Add(CollisionTypes.CT_NONE);
        }

        public virtual void OnPickup()
        {
            PuzzleRun.Current.HasCheckpoint = true;
            // Offset by 8 to the horizontal centre of the 16-wide bounds; for example, a
            // checkpoint at (320, 64) stores (328, 64).
            PuzzleRun.Current.Checkpoint = Position + new Vector2(8, 0);
            PuzzleRun.Current.CurrentExtrasScore += GlobalSettings.Instance.Checkpoint_Points;
            // Restores the drawing that OnCollide turned off just before this call, so the
            // checkpoint stays visible with the Checked animation.
            DrawEnabled = true;
            Animation = "Checked";
            SoundManager.PlayCue("CheckPoint_1", this);
        }

        public override void Register(ObjectManager objectmanager)
        {
            GameState.Current.GetDrawManager("BasicDrawManager").Subscribe(this);
            GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);
            base.Register(objectmanager);
        }

        public override void UpdateLogic(GameTime gameTime)
        {
            Rectangle view = ViewPort.View;
            view.X += (int)ViewPort.Position.X - 200;
            view.Y += (int)ViewPort.Position.Y - 200;
            view.Width += 400;
            view.Height += 400;

            // Uses the same 200-pixel margin around the view as enemies. Outside it no collisions
            // are checked, so the player cannot trigger it there.
            if (view.Contains((int)Position.X, (int)Position.Y))
                ObjectManager.CollisionCheck(this, ref Position, ref Velocity);

            // Refreshes its node only on its first two updates.
            if (numupdates < 2)
            {
                numupdates++;
                UpdateNode();
            }
        }

        public override void Update(GameTime gameTime)
        {
            StartUpdate();
            UpdateLogic(gameTime);
            EndUpdate();
        }

        public override void OnCollide(DeRailObject obj, Vector2 me_v1, Vector2 me_v2, Vector2 other_v1, Vector2 other_v2)
        {
            // Enabled goes false on the first player contact, so each checkpoint is picked up at
            // most once.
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
