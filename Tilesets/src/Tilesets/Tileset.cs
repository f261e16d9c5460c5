/*
 * Describes a tileset sheet: a named texture cut into a grid of equal tiles, numbered row by row
 * from the top-left. TilesetList is the XML shape of the tileset index file, and LoadTilesets
 * turns the names in it into textures through the content manager. SelectTile and TilePosition
 * convert between sheet pixels and tile numbers, DrawTile draws one tile clipped to a view
 * rectangle, and the Draw overloads draw the sheet itself.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System.Xml.Serialization;

namespace Tilesets
{
    public class TilesetList
    {
        /// <summary>
        /// Each name here is loaded as the content asset under Tilesets with that name.
        /// </summary>
        public List<string> Tilesets = new List<string>();

        public TilesetList() { }
    }

    public class Tileset
    {
        public string Name = "Unnamed Tileset";
        public Texture2D Texture;
        public Vector2 TileSize = new Vector2(16, 16);

        /// <summary>
        /// Sheet size in tiles, as floats from the texture size divided by the tile size; for
        /// example, 128x64 with 16x16 tiles gives (8,4). It is zero when no texture is set.
        /// </summary>
        public Vector2 Dimensions
        {
            get
            {
                if (Texture != null)
                {
                    Vector2 dim = new Vector2(Texture.Width, Texture.Height);
                    dim = dim / TileSize;
                    return dim;
                }
                else return Vector2.Zero;
            }
        }

        public Tileset() { }

        public Tileset(string name, Texture2D texture)
        {
            this.Name = name;
            this.Texture = texture;
        }

        public Tileset(string name, Texture2D texture, Vector2 tilesize)
        {
            this.Name = name;
            this.Texture = texture;
            this.TileSize = tilesize;
        }

        public static List<Tileset> LoadTilesets(ContentManager content)
        {
            List<Tileset> tilesets = new List<Tileset>();

            TilesetList list = new TilesetList();

            // Without the index file, the result is an empty list.
            if (File.Exists("Content/Tilesets.xml"))
            {
                using (Stream file = File.OpenRead("Content/Tilesets.xml"))
                {
                    XmlSerializer reader = new XmlSerializer(typeof(TilesetList));
                    list = (TilesetList)reader.Deserialize(file);
                }
            }

            if (list != null)
            {
                foreach (string name in list.Tilesets)
                {
                    tilesets.Add(new Tileset(name, content.Load<Texture2D>("Tilesets\\" + name)));
                }
            }

            return tilesets;
        }

        /// <summary>
        /// Turns a pixel point on the sheet into a row-major tile number: (40,20) with 16x16 tiles
        /// on an 8-column sheet is column 2, row 1, which is tile 10. Points right of or below the
        /// sheet give 0.
        /// </summary>
        public int SelectTile(Vector2 position)
        {
            Vector2 selected = position, dim = this.Dimensions;
            selected.X = (int)(selected.X / TileSize.X);
            selected.Y = (int)(selected.Y / TileSize.Y);

            if (selected.X >= dim.X || selected.Y >= dim.Y)
                return 0;

            return (int)(selected.Y * this.Dimensions.X + selected.X);
        }

        /// <summary>
        /// Works as the inverse of SelectTile, giving the tile's top-left pixel on the sheet; tile
        /// 10 on 8 columns is (32,16).
        /// </summary>
        public Vector2 TilePosition(int tile)
        {
            Vector2 tilepos = Vector2.Zero;
            if (tile >= Dimensions.X)
            {
                tilepos.Y = (tile / (int)Dimensions.X) * (int)TileSize.Y;
                tile -= (tile / (int)Dimensions.X) * (int)Dimensions.X;
            }
            tilepos.X = tile * (int)TileSize.X;

            return tilepos;
        }

        public void DrawTile(Rectangle view, Vector2 position, int tile, SpriteBatch spritebatch)
        {
            Vector2 dim = Dimensions;
            // Indices past the last tile draw nothing.
            if (tile >= (dim.X * dim.Y))
                return;

            int Tiley = (int)(tile / dim.X);
            int Tilex = (int)(tile - Tiley * dim.X);

            Vector2 tilepos = new Vector2(Tilex, Tiley) * TileSize;
            Vector2 edges = Vector2.Zero;
            // Offset of the tile from the view's top-left corner, used to clip the tile to the
            // view.
            Vector2 collide = position - new Vector2(view.X, view.Y);

            // For a tile off the left edge, the hidden part is cut from both source and
            // destination and the tile is drawn from the view's edge. A 16-pixel tile at -5 with
            // the view at 0 draws its source pixels 5 to 15 at x 0, 11 pixels wide.
            if (collide.X < 0)
            {
                edges.X -= collide.X;
                tilepos.X -= collide.X;
                position.X = view.X;
            }
            // Past the right edge, only the width is reduced, and the source start stays the same.
            if (collide.X + this.TileSize.X > view.Width)
            {
                edges.X += (collide.X + this.TileSize.X - view.Width);
            }
            if (collide.Y < 0)
            {
                edges.Y -= collide.Y;
                tilepos.Y -= collide.Y;
                position.Y = view.Y;
            }
            if (collide.Y + this.TileSize.Y > view.Height)
            {
                edges.Y += (collide.Y + this.TileSize.Y - view.Height);
            }

            Rectangle finaldestination = new Rectangle((int)position.X, (int)position.Y, (int)this.TileSize.X - (int)edges.X, (int)this.TileSize.Y - (int)edges.Y);
            Rectangle tiledestination = new Rectangle((int)tilepos.X, (int)tilepos.Y, (int)this.TileSize.X - (int)edges.X, (int)this.TileSize.Y - (int)edges.Y);
            // A tile clipped to no width or height is skipped.
            if (tiledestination.Width > 0 && tiledestination.Height > 0)
                spritebatch.Draw(this.Texture, finaldestination, tiledestination, Color.White);
        }

        /// <summary>
        /// Draws the whole sheet unclipped, inside a batch the caller has already begun.
        /// </summary>
        public void Draw(Vector2 position, SpriteBatch spritebatch)
        {
            spritebatch.Draw(this.Texture, position, Color.White);
        }

        /// <summary>
        /// Draws the part of the sheet seen through the view: position is the offset into the
        /// texture, and that area is drawn at the view's origin.
        /// </summary>
        public void Draw(Rectangle view, Vector2 position, SpriteBatch spritebatch)
        {
            Vector2 origin = new Vector2(view.X, view.Y), edges = Vector2.Zero;

            // A negative offset moves the screen origin instead, so the sheet starts inside the
            // view.
            if (position.X < 0)
            {
                origin.X -= position.X;
                position.X = 0;
            }
            if (position.Y < 0)
            {
                origin.Y -= position.Y;
                position.Y = 0;
            }

            // Trims the source where the view would reach past the texture's right or bottom edge.
            if (position.X + view.Width >= this.Texture.Width)
            {
                edges.X = (position.X + view.Width) - this.Texture.Width;
            }
            if (position.Y + view.Height >= this.Texture.Height)
            {
                edges.Y = (position.Y + view.Height) - this.Texture.Height;
            }

            Rectangle newdestination = new Rectangle((int)position.X, (int)position.Y, view.Width - (int)edges.X, view.Height - (int)edges.Y);

            // correct new destination if we're near the view edges
            if ((int)origin.X + newdestination.Width > view.X + view.Width)
            {
                newdestination.Width -= (int)origin.X + newdestination.Width - (view.X + view.Width);
            }
            if ((int)origin.Y + newdestination.Height > view.Y + view.Height)
            {
                newdestination.Height -= (int)origin.Y + newdestination.Height - (view.Y + view.Height);
            }

            Rectangle finaldestination = new Rectangle((int)origin.X, (int)origin.Y, newdestination.Width, newdestination.Height);

            if (finaldestination.Width < 1 || finaldestination.Height < 1)
                return;

            // Begins and ends its own batch, so it must not be called inside an open Begin/End
            // pair.
            spritebatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            spritebatch.Draw(this.Texture, finaldestination, newdestination, Color.White);
            spritebatch.End();
        }
    }
}
