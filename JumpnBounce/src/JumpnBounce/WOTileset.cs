/*
 * Data classes for world-object tiles. WOSerializable describes one object type by ID, WOTile
 * places an ID at a position, and WOTileset is a named list of definitions. WOTileLayer searches
 * these lists by name and ID.
 */
using System.Collections.Generic;

using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Physics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace JumpnBounce
{
    public class WOSerializable
    {
        public WOType ObjectType;
        public List<CollisionTypes> Collisions = new List<CollisionTypes>();
        public List<PhysicsTypes> Physics = new List<PhysicsTypes>();
        public float Value;
        public Rectangle Bounds = new Rectangle(0, 0, 16, 16);
        /// <summary>
        /// The -1 defaults mean unset; a SpriteID of -1 yields a spriteless WorldObject.
        /// </summary>
        public int ID = -1;
        public int ObjID = -1;
        public float Interval = -1;
        public int SpriteID = -1;
        public string Animation = "";
    }

    public class WOTile
    {
        public Vector2 Position = Vector2.Zero;
        public int ID = -1;

        public WOTile()
        {
        }

        public WOTile(Vector2 Position, int ID)
        {
            this.Position = Position;
            this.ID = ID;
        }
    }

    public class WOTileset
    {
        public List<WOSerializable> Objects = new List<WOSerializable>();
        public string Name = "WorldObjects";

        public WOTileset()
        {
            // Every new tileset starts with one definition, ID 0: a gravity-bound world block with
            // CT_WORLD and CT_DOWN collisions.
            WOSerializable wos = new WOSerializable();
            wos.Physics.Add(PhysicsTypes.PT_GRAVITY);
            wos.Collisions.Add(StaticCollisionTypes.CT_WORLD);
            wos.Collisions.Add(StaticCollisionTypes.CT_DOWN);
            wos.ObjectType = WOType.WO_BLOCK;
            Objects.Add(wos);
            // Setting ID after Add still takes effect because the list holds a reference to the
            // same object.
            wos.ID = 0;
        }
    }
}
