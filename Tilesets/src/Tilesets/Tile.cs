/*
 * Holds one placed tile: its tileset index, its position in layer pixels and a per-draw flag.
 * Being a struct, a copy read from a list is separate, so changes are made by writing a new Tile
 * back.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace Tilesets
{
    [Serializable]
    public struct Tile
    {
        public int TileID;
        public Vector2 Position;
        public bool DrawnThisFrame;

        public Tile(int id, Vector2 pos)
        {
            this.TileID = id;
            this.Position = pos;
            this.DrawnThisFrame = false;
        }

        public Tile(int id, Vector2 pos, bool drawnthisframe)
        {
            this.TileID = id;
            this.Position = pos;
            this.DrawnThisFrame = drawnthisframe;
        }
    }
}
