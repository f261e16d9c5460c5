/*
 * Marks the level's goal. The constructor sets up its collision bounds and records its position in
 * LevelSettings.GoalPosition. The first LevelEnd built creates the bounds and stores them in
 * GlobalSettings.Instance.GoalBounds, and every later one copies them from there. When the player
 * touches it, it switches to the "Goal" animation. Register subscribes it to a draw manager and an
 * update manager before the base registration.
 */
#region Usings
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D.Components.Objects;
using Sprites;
using DeRail_2D.Components.Physics;
using JumpnBounce.Statics;
#endregion

namespace JumpnBounce.Objects
{
    public class LevelEnd : AnimatedObject
    {
        int numupdates;
        
        
        public LevelEnd(Vector2 position, Sprite sprite, string animation)
            :base(position, sprite, animation)
        {
            // A negative width means no goal bounds have been stored yet.
            if(GlobalSettings.Instance.GoalBounds.Width < 0)
            {
                // The box spans -32 to 32 on both axes. It is saved so later goals share it.
                Bounds.X = -32;
                Bounds.Y = -32;
                Bounds.Width = 64;
                Bounds.Height = 64;
                GlobalSettings.Instance.GoalBounds = Bounds;
            }
            else
            {
                Bounds = GlobalSettings.Instance.GoalBounds;
            }
            Mass = 1;
            seed = 0;
            physicsTypes.Add(PhysicsTypes.Collider);
            collisionTypes.Add(CollisionTypes.PlayerObject);
            collisionTypes.Add(CollisionTypes.PhysicsAffected);
            collisionTypes.Add(CollisionTypes.Enemy);
            collisionTypes.Add(CollisionTypes.Platform);

            LevelSettings.GoalPosition = Position;
           
        }

        public override void UpdateLogic(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // UpdateNode runs on only the first two updates. After that the count stays at 2 and
            // this method does nothing.
            if(numupdates < 2)
            {
                numupdates++;
                UpdateNode();
            }
        }

        public override void OnCollide(DeRailObject obj, Vector2 me_v1, Vector2 me_v2, Vector2 other_v1, Vector2 other_v2)
        {
            // Checking the animation name stops each frame of contact from restarting the "Goal"
            // animation.
            if (obj is PlayerObject && Animation != "Goal")
            {
                Animation = "Goal";
                Sprite.GetAnimation("Goal").Start();
            }
            base.OnCollide(obj, me_v1, me_v2, other_v1, other_v2);
        }

        public override void Register(DeRail_2D.Components.Objects.ObjectManager objectmanager)
        {
            DeRail_2D.Components.GameStates.GameState.Current.GetDrawManager("FrontLayer").Subscribe(this);
            DeRail_2D.Components.GameStates.GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);
            base.Register(objectmanager);
        }

    }
}
