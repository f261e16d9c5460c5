/*
 * Pulls tile layers that have no matching tileset out of a tilemap. It turns them into object
 * layers whose objects are added to the current game state's object manager. ExtractObjects does
 * this split once per map and returns the object layers. SpawnObjects later adds the same layers'
 * objects again without touching the map.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Sprites;

using DeRail_2D;
using DeRail_2D.Components;
using Tilesets;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.GameStates;

namespace JumpnBounce
{
    public class ObjectExtractor
    {
        public static List<WOTileLayer> ExtractObjects(ref Tilemap map, ref List<Tileset> tilesets, ref List<WOTileset> WOT)
        {
            List<WOTileLayer> WOTLs = new List<WOTileLayer>();
            // A null map yields an empty list rather than an error.
            if (map == null)
                return WOTLs;
            try
            {
                List<TileLayer> removables = new List<TileLayer>();
                bool found;
                // A layer whose TilesetName equals, case-sensitively, the Name of any tileset
                // stays a tile layer. Every other layer is treated as an object layer.
                foreach (TileLayer tl in map.TileLayers)
                {
                    found = false;

                    //  Find Corresponding TileSet
                    foreach (Tileset ts in tilesets)
                        if (ts.Name.Equals(tl.TilesetName))
                        {
                            found = true;
                            break;
                        }
                    if (found)
                        continue;
                    WOTLs.Add(new WOTileLayer(DeRailGame.Instance, tl));
                    WOTLs[WOTLs.Count - 1].AddToObjectManager(GameState.Current.ObjectManager, WOT);
                    removables.Add(tl);
                }

                // Layers are removed only after the loop, because removing from map.TileLayers
                // while enumerating it would throw.
                foreach (TileLayer rtl in removables)
                {
                    map.TileLayers.Remove(rtl);
                }
                removables.Clear();
            }
            catch (Exception e)
            {
                throw new Exception("Could not extract the map's objects: " + e.Message, e);
            }
            return WOTLs;
        }

        public static void SpawnObjects(ref List<WOTileset> WOT, ref List<WOTileLayer> WOTLs)
        {
            if (WOTLs == null)
                return;
            try
            {
                foreach (WOTileLayer wotl in WOTLs)
                    wotl.AddToObjectManager(GameState.Current.ObjectManager, WOT);
            }
            catch (Exception e)
            {
                throw new Exception("Could not spawn the map's objects: " + e.Message, e);
            }
        }
    }
}
