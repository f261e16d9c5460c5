/*
 * Turns a layer of placed world-object tiles into live game objects. Each WOTile stores only a
 * position and a definition ID. AddToObjectManager looks up the named WOTileset, matches each tile
 * to its WOSerializable definition and copies that definition onto a WorldObject. It then
 * registers that object or, for special types, a dedicated class built from its position and
 * sprite. The player start type registers nothing and only sets the level start position.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Sprites;
using Tilesets;

using DeRail_2D;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.GameStates;

using JumpnBounce.Objects.Enemies;
using JumpnBounce.Objects.Pickups;
using JumpnBounce.Objects;
using JumpnBounce.Statics;

namespace JumpnBounce
{
    public class WOTileLayer : GameComponent
    {
        public DeRailGame Game { get; set; }
        /// <summary>
        /// Placed tiles; their IDs refer to WOSerializable.ID in the matching tileset.
        /// </summary>
        public List<WOTile> Objects = new List<WOTile>();
        public Vector2 Grid = new Vector2(16, 16);
        public string Tilesetname = "WorldObjects";

        public WOTileLayer(DeRailGame game)
            : base(game)
        {
            // Only this constructor sets Game; the other two leave it null.
            Game = game;
        }

        public WOTileLayer(Game game, string Tilesetname, Vector2 Grid)
            : base(game)
        {
            this.Tilesetname = Tilesetname;
            this.Grid = Grid;
        }

        public WOTileLayer(Game game, TileLayer TileLayer)
            : base(game)
        {
            Tilesetname = TileLayer.TilesetName;
            Grid = TileLayer.Grid;
            // Copies each tile's position and tile ID; the source layer's own tiles are not kept.
            foreach (Tile t in TileLayer.Tiles)
                Objects.Add(new WOTile(t.Position, t.TileID));
        }

        public void AddToObjectManager(ObjectManager objectManager, List<WOTileset> TileSets)
        {
            WOTileset TileSet = null;
            // Matches by exact name. With duplicate names the last one in the list wins; with
            // none, the method returns without registering anything.
            foreach (WOTileset ts in TileSets)
            {
                if (ts.Name.Equals(Tilesetname))
                    TileSet = ts;
            }

            if (TileSet == null)
                return;

            foreach (WOTile wo in Objects)
            {
                WOSerializable wos = null;
                // Linear search per tile. The last definition with a matching ID wins, and tiles
                // without one are skipped.
                foreach (WOSerializable ws in TileSet.Objects)
                {
                    if (ws.ID == wo.ID)
                        wos = ws;
                }

                if (wos != null)
                {
                    WorldObject worldObject;
                    // SpriteID -1 marks a spriteless object, which WorldObject.Register keeps out
                    // of the draw manager.
                    if (wos.SpriteID == -1)
                    {
                        worldObject = new WorldObject(wo.Position);
                    }
                    else
                    {
                        worldObject = new WorldObject(
                            DeRailGame.Instance.SpriteManager.GetSprite(wos.SpriteID), wos.Animation, wo.Position);
                    }

                    // Bounds is a value copy, but the collision and physics lists are assigned by
                    // reference. Every object made from one definition therefore shares them with
                    // the definition and with each other, and changing one list changes them all.
                    worldObject.Bounds = wos.Bounds;
                    worldObject.collisionTypes = wos.Collisions;
                    worldObject.physicsTypes = wos.Physics;
                    worldObject.woType = wos.ObjectType;
                    worldObject.Value = wos.Value;
                    worldObject.ObjID = wos.ObjID;
                    worldObject.SpriteID = wos.SpriteID;

                    // For the special types the WorldObject only carries the copied data; it is
                    // registered itself only in the final else.
                    if (worldObject.woType == WOType.WO_PLAYERSTART)
                    {
                        // Stores the tile centre; for example, a tile at (32, 48) gives a start of
                        // (40, 56).
                        LevelSettings.StartPosition =
                            worldObject.Position + new Vector2(8, 8);
                    }
                    else if (worldObject.woType == WOType.WO_ENEMY_1)
                    {
                        // Enemies, invisible markers and the level end are offset by (8, 8) to the
                        // tile centre, matching the centred 16x16 bounds that Enemy sets.
                        objectManager.RegisterObject(
                            new HorizontalEnemy(worldObject.Position + new Vector2(8, 8),
                            DeRailGame.Instance.SpriteManager.GetSprite(worldObject.SpriteID), worldObject.Animation));
                    }
                    else if (worldObject.woType == WOType.WO_ENEMY_2)
                    {
                        objectManager.RegisterObject(
                            new VerticalEnemy(worldObject.Position + new Vector2(8, 8),
                            DeRailGame.Instance.SpriteManager.GetSprite(worldObject.SpriteID), worldObject.Animation));
                    }
                    else if (worldObject.woType == WOType.WO_ENEMY_3)
                    {
                        objectManager.RegisterObject(
                            new PlatformEnemy(worldObject.Position + new Vector2(8, 8),
                            DeRailGame.Instance.SpriteManager.GetSprite(worldObject.SpriteID), worldObject.Animation));
                    }
                    else if (worldObject.woType == WOType.WO_INVISIBLEENEMY)
                    {
                        objectManager.RegisterObject(
                            new InvisibleEnemy(worldObject.Position + new Vector2(8, 8)));
                    }
                    else if (worldObject.woType == WOType.WO_LEVELEND)
                    {
                        objectManager.RegisterObject(
                            new global::JumpnBounce.Objects.LevelEnd(worldObject.Position + new Vector2(8, 8),
                            DeRailGame.Instance.SpriteManager.GetSprite(worldObject.SpriteID), worldObject.Animation));
                    }
                    else if (worldObject.woType == WOType.WO_BREAKABLE)
                    {
                        // Breakables, extra balls, checkpoints and point pickups keep the tile's
                        // corner position and are not offset.
                        objectManager.RegisterObject(
                            new BreakableBlock(worldObject.Position, 
                            DeRailGame.Instance.SpriteManager.GetSprite(worldObject.SpriteID)));
                    }
                    else if (worldObject.woType == WOType.WO_EXTRABALL)
                    {
                        objectManager.RegisterObject(
                            new ExtraBall(worldObject.Position, 
                            DeRailGame.Instance.SpriteManager.GetSprite(worldObject.SpriteID)));
                    }
                    else if (worldObject.woType == WOType.WO_CHECKPOINT)
                    {
                        objectManager.RegisterObject(
                            new Checkpoint(worldObject.Position, 
                            DeRailGame.Instance.SpriteManager.GetSprite(worldObject.SpriteID)));
                    }
                    else if (worldObject.woType == WOType.WO_POINTS_1)
                    {
                        // The five point types differ only in the value read from GlobalSettings
                        // for types 1 to 5.
                        objectManager.RegisterObject(
                            new ExtraPoints(worldObject.Position, GlobalSettings.Instance.ExtraPointsValue_1,
                            DeRailGame.Instance.SpriteManager.GetSprite(worldObject.SpriteID)));
                    }
                    else if (worldObject.woType == WOType.WO_POINTS_2)
                    {
                        objectManager.RegisterObject(
                            new ExtraPoints(worldObject.Position, GlobalSettings.Instance.ExtraPointsValue_2,
                            DeRailGame.Instance.SpriteManager.GetSprite(worldObject.SpriteID)));
                    }
                    else if (worldObject.woType == WOType.WO_POINTS_3)
                    {
                        objectManager.RegisterObject(
                            new ExtraPoints(worldObject.Position, GlobalSettings.Instance.ExtraPointsValue_3,
                            DeRailGame.Instance.SpriteManager.GetSprite(worldObject.SpriteID)));
                    }
                    else if (worldObject.woType == WOType.WO_POINTS_4)
                    {
                        objectManager.RegisterObject(
                            new ExtraPoints(worldObject.Position, GlobalSettings.Instance.ExtraPointsValue_4,
                            DeRailGame.Instance.SpriteManager.GetSprite(worldObject.SpriteID)));
                    }
                    else if (worldObject.woType == WOType.WO_POINTS_5)
                    {
                        objectManager.RegisterObject(
                            new ExtraPoints(worldObject.Position, GlobalSettings.Instance.ExtraPointsValue_5,
                            DeRailGame.Instance.SpriteManager.GetSprite(worldObject.SpriteID)));
                    }
                    else if (worldObject.woType == WOType.WO_SPRITE)
                    {
                        // Uses the definition's animation string, which the WorldObject also
                        // received when built with a sprite.
                        objectManager.RegisterObject(
                            new SpriteElement(worldObject.Position,
                            DeRailGame.Instance.SpriteManager.GetSprite(worldObject.SpriteID), wos.Animation));
                    }
                    else
                        objectManager.RegisterObject(worldObject);
                }
            }
        }
    }
}
