/*
 * Stores a layer's tiles in a flat list and draws the ones near the view, using a tree built over
 * that list to find them. Draw claims a shared buffer, fills it from the tree (or, while no tree
 * exists, from the whole list while it queues the tree build), batches the buffered tiles through
 * the tileset, then empties the buffer. SetTile changes the list and then rebuilds the tree from
 * scratch, using the bounds from GetEdges.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

using DeRail_2D.Components.Threading;


namespace Tilesets
{
    [Serializable]
    public class TileLayer
    {
        public int DrawnTiles = 0;
        protected TileTree TileTree;
        private Rectangle viewRect;

        public List<Tile> Tiles = new List<Tile>();
        public Vector2 Grid = new Vector2(16, 16);
        public string TilesetName = "PostTown01";

        /// <summary>
        /// Cleared while Draw is filling and drawing DrawBuffer; set back by ResetBuffer or by the
        /// empty-buffer return.
        /// </summary>
        protected bool BufferReady = true;
        protected List<Tile> DrawBuffer = new List<Tile>();

        public TileLayer() { }

        public TileLayer(string tilesetname, Vector2 grid)
        {
            this.TilesetName = tilesetname;
            this.Grid = grid;
        }

        public void InitializeTileTree()
        {
            Rectangle tilesize = new Rectangle(0, 0, (int)Grid.X, (int)Grid.Y);
            // Pads the tiles' bounding box by two grid cells on every side. For example, grid 16
            // and tiles from (0,0) to (160,96) give the root rectangle (-32,-32,224,160), whose
            // nodes split above 20 tiles but not below 64 pixels.
            Vector4 e = GetEdges();
            e.Y += Grid.X * 2;
            e.Z += Grid.Y * 2;
            e.W -= Grid.X * 2;
            e.X -= Grid.Y * 2;
            Rectangle whole = new Rectangle((int)e.W, (int)e.X, (int)(e.Y - e.W), (int)(e.Z - e.X));
            TileTree = new TileTree(whole, Tiles, 20, 64, tilesize);
        }

        public void ResetBuffer()
        {
            for (int i = 0; i < DrawBuffer.Count; i++)
                DrawBuffer[i] = new Tile(DrawBuffer[i].TileID, DrawBuffer[i].Position, false);

            DrawBuffer.Clear();
            BufferReady = true;
        }

        public void Draw(Tileset tileset, Rectangle view, Vector2 position, SpriteBatch spritebatch)
        {
            if (tileset != null)
            {
                int x = 0;
                while (!BufferReady) x++;
                BufferReady = false;

                if (TileTree != null)
                {
                    // Moves the view into layer coordinates, because tile positions do not include
                    // the map position.
                    viewRect = view;
                    viewRect.X -= (int)position.X;
                    viewRect.Y -= (int)position.Y;
                    TileTree.GetTiles(ref viewRect, ref DrawBuffer);
                }
                else
                {
                    // Without a tree, every tile is drawn, and InitializeTileTree is handed to
                    // WorkManager so later frames can use the tree.
                    DrawBuffer.AddRange(Tiles);
                    WorkManager.NewTask(new WorkItem(InitializeTileTree), false);
                }

                if (DrawBuffer.Count == 0)
                {
                    BufferReady = true;
                    return;
                }

                int drawncount = 0;

                // Texture sorting groups draws that share the tileset texture; because Begin is
                // called here, the caller must not already have this batch open.
                spritebatch.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied);

                int tilestodraw = 0;
                for (int i = 0; i < DrawBuffer.Count; i++)
                {
                    // Entries whose flag is already set when collected are skipped; the flag is
                    // set only on the buffer's copy of each drawn entry.
                    if (!DrawBuffer[i].DrawnThisFrame)
                    {
                        DrawBuffer[i] = new Tile(DrawBuffer[i].TileID, DrawBuffer[i].Position, true);
                        // Screen position is the view origin plus the map position plus the tile's
                        // own position.
                        Vector2 newposition = new Vector2(view.X, view.Y) + position + DrawBuffer[i].Position;
                        // Once more than 500 tiles have gone into the batch, it is ended and begun
                        // again before the next tile.
                        if (tilestodraw > 500)
                        {
                            spritebatch.End();
                            spritebatch.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied);
                            tilestodraw = 0;
                        }
                        tileset.DrawTile(view, newposition, DrawBuffer[i].TileID, spritebatch);
                        drawncount++;
                        tilestodraw++;
                    }
                }

                spritebatch.End();
                DrawnTiles = drawncount;

                ResetBuffer();
            }
        }

        public Tile getTileatPos(Vector2 position)
        {
            foreach (Tile tile in Tiles)
                if (tile.Position == position)
                    return tile;

            // A missing tile comes back with TileID -1, which SetTile treats as the empty marker.
            return new Tile(-1, position);
        }

        /// <summary>
        /// A non-negative id replaces or adds the tile at the exact coordinates, and a negative id
        /// removes it; the tree is rebuilt after every call.
        /// </summary>
        public void SetTile(int tile, Vector2 tilecoords)
        {
            Tile tileatpos = getTileatPos(tilecoords);
            if (tile >= 0)
            {
                if (tileatpos.TileID != -1)
                {
                    // IndexOf compares all fields, and tileatpos is an unmodified copy of the
                    // first match, so it finds that same entry.
                    int index = Tiles.IndexOf(tileatpos);
                    Tiles[index] = new Tile(tile, tileatpos.Position, tileatpos.DrawnThisFrame);
                }
                else
                    Tiles.Add(new Tile(tile, tilecoords));
            }
            else
            {
                if (tileatpos.TileID != -1)
                    Tiles.Remove(tileatpos);
            }

            InitializeTileTree();
        }

        /// <summary>
        /// Returns the minimum X in W, the minimum Y in X, the maximum X in Y and the maximum Y in
        /// Z; with no tiles, the MaxValue and MinValue starting values come back unchanged.
        /// </summary>
        public Vector4 GetEdges()
        {
            Vector4 edges = Vector4.Zero;
            edges.W = float.MaxValue;
            edges.X = float.MaxValue;
            edges.Y = float.MinValue;
            edges.Z = float.MinValue;

            foreach (Tile t in Tiles)
            {
                if (t.Position.X < edges.W)
                    edges.W = t.Position.X;
                if (t.Position.X > edges.Y)
                    edges.Y = t.Position.X;

                if (t.Position.Y < edges.X)
                    edges.X = t.Position.Y;
                if (t.Position.Y > edges.Z)
                    edges.Z = t.Position.Y;
            }

            return edges;
        }
    }
}
