/*
 * The generic object built from a tile definition, used directly for blocks and other types
 * without a dedicated class. Once registered, it is updated each frame and drawn only if it has a
 * sprite. As an enabled IMakeEnemyTurn, it is treated as world geometry when an enemy collides
 * with it.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.GameStates;

using Sprites;

using JumpnBounce.Interfaces;

namespace JumpnBounce
{
    public class WorldObject : AnimatedObject, IMakeEnemyTurn
    {
        public WOType woType;
        public int SpriteID = -1, ObjID = -1;
        public string PlayCue;
        public Cue Cue;
        public SoundBank sounds;
        public float Value;
        bool active = true;
        /// <summary>
        /// Hides the base Enabled with a separate property, and this one implements
        /// IMakeEnemyTurn.Enabled, which Enemy.ShouldTurn reads.
        /// </summary>
        public new bool Enabled { get; set; }
        int numupdates = 0;

        public WorldObject(Vector2 position)
            : base(position, null, "")
        {
            Enabled = true;
            // Centred horizontally and extending 16 pixels above Position; the tile layer
            // overwrites this with the definition's bounds.
            Bounds = new Rectangle(-8, -16, 16, 16);
            physicsTypes.Add(PhysicsTypes.PT_GRAVITY);
            collisionTypes.Add(StaticCollisionTypes.CT_DOWN);
            collisionTypes.Add(StaticCollisionTypes.CT_WORLD);
        }

        public WorldObject(Sprite sprite, string animation, Vector2 aPosition)
            : base(aPosition, sprite, animation)
        {
            Enabled = true;
            Bounds = new Rectangle(-8, -16, 16, 16);
            physicsTypes.Add(PhysicsTypes.PT_GRAVITY);
            collisionTypes.Add(StaticCollisionTypes.CT_DOWN);
            collisionTypes.Add(StaticCollisionTypes.CT_WORLD);
        }

        public override void Register(ObjectManager objectmanager)
        {
            base.Register(objectmanager);
            GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);
            // Spriteless objects are updated and collide but are never drawn through this manager.
            if (Sprite != null)
                GameState.Current.GetDrawManager("BasicDrawManager").Subscribe(this);
            // Places the object in its node at once, before its first update.
            UpdateNode();
        }

        public override void UpdateLogic(GameTime gameTime)
        {
            // Objects with gravity are treated as static: they never move and refresh their node
            // only on their first two updates.
            if (ContainsPhysicsType(PhysicsTypes.PT_GRAVITY))
            {
                if (numupdates < 2)
                {
                    numupdates++;
                    UpdateNode();
                }
                return;
            }
            // For objects without gravity this calls base.Update, not base.UpdateLogic.
            base.Update(gameTime);
        }

        public override void OnCollide(DeRailObject obj, Vector2 me_v1, Vector2 me_v2, Vector2 other_v1, Vector2 other_v2)
        {
            // Blocks skip the base collision reaction entirely.
            if (woType == WOType.WO_BLOCK)
                return;
            base.OnCollide(obj, me_v1, me_v2, other_v1, other_v2);
        }
    }
}
