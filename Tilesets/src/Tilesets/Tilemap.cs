/*
 * Holds a map's layers together with a shared view rectangle and scroll position, and saves or
 * loads the whole map as XML under Content/Maps. Drawing pairs each layer with the tileset whose
 * name matches its TilesetName and lets the layer draw itself. Editing snaps a pixel point to the
 * layer grid relative to the map position and passes it to the layer's SetTile, which rebuilds
 * that layer's tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System.Xml.Serialization;

namespace Tilesets
{
    [Serializable]
    public class Tilemap
    {
        public int NumLayers { get { return TileLayers.Count; } }
        public List<TileLayer> TileLayers = new List<TileLayer>();

        public Vector2 Grid = new Vector2(16,16);
        /// <summary>
        /// Screen rectangle the tiles are drawn into; its origin is added to every tile's draw
        /// position.
        /// </summary>
        public Rectangle View = new Rectangle(0, 0, 1280, 720);
        /// <summary>
        /// Scroll offset of the map, subtracted when placing tiles and added when drawing them.
        /// </summary>
        public Vector2 Position = Vector2.Zero;

        public Tilemap() { }

        public Tilemap(Vector2 grid, Rectangle view)
        {
            Grid = grid;
            View = view;
        }

        public static Tilemap LoadMap(string filename)
        {
            Tilemap loaded = null;

            // A missing file or an empty name gives null; read failures are rethrown with the map
            // name, keeping the cause as the inner exception.
            if (File.Exists("Content/Maps/" + filename + ".map") && filename != "")
            {
                Stream tm = null;
                XmlSerializer deserializer = new XmlSerializer(typeof(Tilemap));

                try
                {
                    tm = new FileStream("Content/Maps/" + filename + ".map",
                        FileMode.Open, FileAccess.Read, FileShare.None);
                    loaded = (Tilemap)deserializer.Deserialize(tm);
                }
                catch (Exception e)
                {
                    throw new Exception("Could not load the map " + filename + ": " + e.Message, e);
                }
                finally
                {
                    // Closes the stream whether or not deserialization succeeded.
                    if (tm != null)
                        tm.Close();
                }
            }

            return loaded;
        }

        public bool SaveMap(string filename)
        {
            bool result = false;
            // An empty name returns false without touching the disk.
            if (filename != "")
            {
                Stream tm = null;
                XmlSerializer serializer = new XmlSerializer(typeof(Tilemap));

                try
                {
                    // Create overwrites an existing map of the same name; any exception while
                    // writing leaves the result false.
                    tm = new FileStream("Content/Maps/" + filename + ".map",
                        FileMode.Create, FileAccess.Write, FileShare.None);
                    serializer.Serialize(tm, this);

                    result = true;
                }
                catch (Exception) { }
                finally
                {
                    if (tm != null)
                        tm.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the same layout as TileLayer.GetEdges (minima in W and X, maxima in Y and Z),
        /// combined over all layers; with no layers, the starting extremes are returned.
        /// </summary>
        public Vector4 GetEdges()
        {
            Vector4 edges = Vector4.Zero;
            edges.W = float.MaxValue;
            edges.X = float.MaxValue;
            edges.Y = float.MinValue;
            edges.Z = float.MinValue;

            Vector4 layeredges;
            foreach (TileLayer tl in TileLayers)
            {
                layeredges = tl.GetEdges();
                if (layeredges.W < edges.W)
                    edges.W = layeredges.W;
                if (layeredges.X < edges.X)
                    edges.X = layeredges.X;
                if (layeredges.Y > edges.Y)
                    edges.Y = layeredges.Y;
                if (layeredges.Z > edges.Z)
                    edges.Z = layeredges.Z;
            }

            return edges;
        }

        public TileLayer GetLayer(int layer)
        {
            // Out-of-range indices give null instead of throwing.
            if (layer < (TileLayers.Count) && layer >= 0)
                return TileLayers[layer];
            else return null;
        }

        public void AddLayer(Tileset tileset)
        {
            // The new layer takes the map's grid, not the tileset's tile size.
            TileLayers.Add(new TileLayer(tileset.Name , Grid));
        }

        /// <summary>
        /// A layer whose tileset name has no match is not drawn, and a layer with several matching
        /// tilesets is drawn once for each.
        /// </summary>
        public void Draw(List<Tileset> tilesets, SpriteBatch spritebatch)
        {
            foreach (TileLayer tl in TileLayers)
            {
                foreach (Tileset ts in tilesets)
                {
                    if (ts.Name.Equals(tl.TilesetName))
                    {
                        tl.Draw(ts, View, Position, spritebatch);
                    }
                }
            }
        }

        public void DrawLayer(int layer, List<Tileset> tilesets, SpriteBatch spritebatch)
        {
            // Invalid layer indices are ignored.
            if (layer < 0 || layer >= this.NumLayers)
                return;

            foreach (Tileset ts in tilesets)
            {
                if (ts.Name.Equals(TileLayers[layer].TilesetName))
                {
                    TileLayers[layer].Draw(ts, View, Position, spritebatch);
                }
            }
        }

        public void setTile(int layer, int tile, Vector2 tileposition)
        {
            // Converts the point into layer coordinates by removing the scroll offset.
            tileposition -= Position;
            
            // Snaps down to the cell origin. Floor is needed for negative values because the int
            // cast truncates toward zero: with grid 16, -5 floors to -16 where the cast alone
            // gives 0, and 37 gives 32.
            if (tileposition.X < 0)
                tileposition.X = ((int)Math.Floor(tileposition.X / TileLayers[layer].Grid.X)) * (int)TileLayers[layer].Grid.X;
            else
                tileposition.X = ((int)(tileposition.X / TileLayers[layer].Grid.X)) * (int)TileLayers[layer].Grid.X;

            if (tileposition.Y < 0)
                tileposition.Y = ((int)Math.Floor(tileposition.Y / TileLayers[layer].Grid.Y)) * (int)TileLayers[layer].Grid.Y;
            else
                tileposition.Y = ((int)(tileposition.Y / TileLayers[layer].Grid.Y)) * (int)TileLayers[layer].Grid.Y;

            TileLayers[layer].SetTile(tile, tileposition);
        }

        /// <summary>
        /// Places a block of tiles picked from the tileset, keeping each tile's sheet layout
        /// relative to the first tile in the list.
        /// </summary>
        public void setTiles(int layer, List<int> tiles, Vector2 placeposition, Tileset tileset)
        {
            // A null or empty list, or a missing tileset, does nothing.
            if (tiles == null || tiles.Count < 1 || tileset == null)
                return;

            placeposition -= Position;
            if (placeposition.X < 0)
                placeposition.X = ((int)Math.Floor(placeposition.X / TileLayers[layer].Grid.X)) * (int)TileLayers[layer].Grid.X;
            else
                placeposition.X = ((int)(placeposition.X / TileLayers[layer].Grid.X)) * (int)TileLayers[layer].Grid.X;

            if (placeposition.Y < 0)
                placeposition.Y = ((int)Math.Floor(placeposition.Y / TileLayers[layer].Grid.Y)) * (int)TileLayers[layer].Grid.Y;
            else
                placeposition.Y = ((int)(placeposition.Y / TileLayers[layer].Grid.Y)) * (int)TileLayers[layer].Grid.Y;

            // Each index's row and column come from the sheet width in tiles. For example, with 8
            // columns and tiles [9,10,17], tile 9 is at column 1, row 1 and lands on the snapped
            // point, 10 lands one tile to its right and 17 one tile below it.
            Vector2 dim = tileset.Dimensions;
            int tiley = (int)(tiles[0] / dim.X);
            int tilex = (int)(tiles[0] - tiley * dim.X);
            foreach (int tile in tiles)
            {
                int y = (int)(tile / dim.X);
                int x = (int)(tile - y * dim.X);
                x -= tilex;
                y -= tiley;
                // Offsets use the tileset's tile size, while the snap above used the layer grid.
                Vector2 pos = new Vector2(x * tileset.TileSize.X, y * tileset.TileSize.Y);
                Vector2 actualpos = placeposition + pos;
                // Each SetTile call rebuilds the layer's tree, so the tree is rebuilt once per
                // tile placed.
                TileLayers[layer].SetTile(tile, actualpos);
            }
        }
    }
}
