/*
 * Builds a region tree over tiles for view culling. Each node keeps every tile that overlaps its
 * rectangle, and once it holds more than the threshold it splits into two or four children, each
 * of which re-filters the parent's full list. Splitting recurses through the child constructors,
 * and GetTiles walks down only where the view overlaps a node. TileTree is the root variant, whose
 * rectangle grows to cover every tile given at construction.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace Tilesets
{
    public class TileTreeNode
    {
        List<TileTreeNode> Children;
        int Treshold, MinimumNodeSize;
        List<Tile> Tiles = new List<Tile>();
        Rectangle Rectangle = new Rectangle();
        Rectangle TileSize = new Rectangle();

        bool Leaf = true;

        public TileTreeNode(Rectangle rect, List<Tile> tiles, int treshold, int minsize, Rectangle tilesize)
        {
            this.Rectangle = rect;
            this.Treshold = treshold;
            this.MinimumNodeSize = minsize;
            TileSize = tilesize;
            this.InsertRange(tiles);
        }

        public bool Insert(Tile tile)
        {
            return Insert(tile, true, false);
        }

        public bool Insert(Tile tile, bool considerbirth, bool expand)
        {
            // TileSize is reused as the tile's rectangle: only its X and Y move to the tile, so
            // its width and height stay those given at construction.
            TileSize.X = (int)tile.Position.X;
            TileSize.Y = (int)tile.Position.Y;
            if (!expand)
            {
                if (Rectangle.Contains(TileSize) || Rectangle.Intersects(TileSize))
                {
                    // Tiles stay in this node even after it splits, so a node lists everything in
                    // its area and GetTiles can take them all at once.
                    Tiles.Add(tile); 
                    if (!Leaf)
                        foreach (TileTreeNode child in Children)
                            child.Insert(tile, considerbirth, false);
                    if (considerbirth)
                        ConsiderBirth();
                    return true;
                }
                else return false;
            }
            else
            {
                // Expanding grows the node to the union of its rectangle and the tile, so the tile
                // is accepted however far away it lies.
                Rectangle = Rectangle.Union(Rectangle, TileSize);
                Tiles.Add(tile);
                if (!Leaf)
                    foreach (TileTreeNode child in Children)
                        child.Insert(tile, considerbirth, false);
                if (considerbirth)
                    ConsiderBirth();
                return true;
            }
        }

        public virtual void InsertRange(List<Tile> tiles)
        {
            InsertRange(tiles, false);
        }

        public void InsertRange(List<Tile> tiles, bool expand)
        {
            foreach (Tile t in tiles)
                this.Insert(t, false, expand);
            ConsiderBirth();
        }

        protected void ConsiderBirth()
        {
            // InsertRange runs this once after all its inserts, so a list of 21 tiles with
            // threshold 20 splits the node once.
            if (Leaf && Tiles.Count > Treshold)
            {
                CreateChildren();
            }
        }

        protected void CreateChildren()
        {
            // Halves each side with integer division; for example, 224x160 with minimum 64 gives
            // 112x80, both large enough, so four quadrants are made.
            int newheight = Rectangle.Height / 2;
            int newwidth = Rectangle.Width / 2;

            // When both halves fall under the minimum, the node stays a leaf however many tiles it
            // holds.
            if (newwidth < MinimumNodeSize && newheight < MinimumNodeSize)
                return;

            Leaf = false;
            int numChildren = 4;
            // A node too short to halve keeps its full height and is cut into columns: four
            // columns of a quarter width if that quarter exceeds the minimum, otherwise two
            // halves. For example, 512x100 with minimum 64 gives four 128x100 columns; rows are
            // cut the same way below when the width is too small.
            if (newheight < MinimumNodeSize)
            {
                newheight = Rectangle.Height;

                if (newwidth / 2 > MinimumNodeSize)
                    newwidth = newwidth / 2;
                else
                    numChildren = 2;

                Children = new List<TileTreeNode>(numChildren);
                for (int i = 0; i < numChildren; i++)
                {
                    Rectangle newrect = new Rectangle(Rectangle.X + i * newwidth, Rectangle.Y, newwidth, newheight);
                    // Each child receives the parent's whole list, keeps only the tiles that
                    // overlap it, and may split further in its own constructor.
                    Children.Add(new TileTreeNode(newrect, Tiles, Treshold, MinimumNodeSize, TileSize));
                }
            }
            else if (newwidth < MinimumNodeSize)
            {
                newwidth = Rectangle.Width;

                if (newheight / 2 > MinimumNodeSize)
                    newheight = newheight / 2;
                else
                    numChildren = 2;

                Children = new List<TileTreeNode>(numChildren);
                for (int i = 0; i < numChildren; i++)
                {
                    Rectangle newrect = new Rectangle(Rectangle.X, Rectangle.Y + i * newheight, newwidth, newheight);
                    Children.Add(new TileTreeNode(newrect, Tiles, Treshold, MinimumNodeSize, TileSize));
                }
            }
            else
            {
                Children = new List<TileTreeNode>(4);
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        Rectangle newrect = new Rectangle(Rectangle.X + j * newwidth, Rectangle.Y + i * newheight, newwidth, newheight);
                        Children.Add(new TileTreeNode(newrect, Tiles, Treshold, MinimumNodeSize, TileSize));
                    }
                }
            }
        }

        public void GetTiles(ref Rectangle view, ref List<Tile> tiles)
        {
            // A node lying wholly inside the view hands over all its tiles without descending, and
            // a partly overlapping leaf does the same, so some returned tiles can lie outside the
            // view.
            if (view.Contains(Rectangle))
            {
                tiles.AddRange(Tiles);
                return;
            }
            else if (Rectangle.Contains(view) || Rectangle.Intersects(view))
            {
                if (Leaf == true)
                {
                    tiles.AddRange(Tiles);
                    return;
                }

                // A tile overlapping several children is added once per child, so the list can
                // hold duplicates.
                foreach (TileTreeNode child in Children)
                    child.GetTiles(ref view, ref tiles);
            }
        }
    }

    public class TileTree : TileTreeNode
    {
        public TileTree(Rectangle rect, List<Tile> tiles, int treshold, int minsize, Rectangle tilesize) : base(rect, tiles, treshold, minsize, tilesize) { }

        /// <summary>
        /// The base constructor calls this override, so the root expands to take in tiles outside
        /// the given rectangle instead of rejecting them.
        /// </summary>
        public override void InsertRange(List<Tile> tiles)
        {
            InsertRange(tiles, true);
        }
    }
}
