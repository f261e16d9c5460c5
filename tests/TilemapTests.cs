/*
 * Checks Tilemap and TileTree: the edges that tiles span across layers, view culling, cell
 * snapping when placing, replacing and erasing tiles, placing a block from a tileset, saving and
 * loading maps, and drawing tiles and single layers. Pure data tests build maps with no textures.
 * Tests that make textures or draw run on the game's thread through TestGame.Run, and file tests
 * run inside TestGame.InTempFolder so that Content/Maps is a throwaway folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Tilesets;
using Xunit;

namespace Tests
{
    /// <summary>Tile map edges and culling (job 5) and the editing calls the game does not make (job 18).</summary>
    public class TilemapTests
    {
        /// <summary>
        /// The grid is 16 by 16 with a 1280 by 720 view. Each layer gets a tileset with only a name
        /// and no texture, which is enough for tests that never draw.
        /// </summary>
        private static Tilemap MapWithLayers(params string[] tilesets)
        {
            Tilemap map = new Tilemap(new Vector2(16, 16), new Rectangle(0, 0, 1280, 720));
            foreach (string name in tilesets)
                map.AddLayer(new Tileset(name, null));
            return map;
        }

        /// <summary>
        /// Fills a texture with one color so that a sampled pixel shows which tileset drew it. It
        /// needs the game's graphics device, so callers run inside TestGame.Run.
        /// </summary>
        private static Texture2D Flat(int width, int height, Color color)
        {
            Texture2D texture = new Texture2D(TestGame.Game.GraphicsDevice, width, height);
            texture.SetData(Enumerable.Repeat(color, width * height).ToArray());
            return texture;
        }

        /// <summary>What draw leaves on a cleared render target of that size.</summary>
        private static Color[] Drawn(int width, int height, Action<SpriteBatch> draw)
        {
            // The target is cleared to transparent, so any pixel the draw did not reach reads back
            // as Color.Transparent. It is unbound from the device before its pixels are read back.
            GraphicsDevice device = TestGame.Game.GraphicsDevice;
            RenderTarget2D target = new RenderTarget2D(device, width, height);
            device.SetRenderTarget(target);
            device.Clear(Color.Transparent);
            draw(new SpriteBatch(device));
            device.SetRenderTarget(null);
            Color[] pixels = new Color[width * height];
            target.GetData(pixels);
            return pixels;
        }

        [Fact]
        public void GetEdges_SpansTheTilesOfEveryLayer()
        {
            Tilemap map = MapWithLayers("A", "B");
            // The first two tiles fall on layer 0 and the third on layer 1. The x of -10 snaps to
            // the cell at -16.
            map.setTile(0, 1, new Vector2(16, 32));
            map.setTile(0, 1, new Vector2(64, 48));
            map.setTile(1, 1, new Vector2(-10, 80));

            // The tiles sit at (16,32), (64,48) and (-16,80), so the expected vector is minimum y
            // 32, maximum x 64, maximum y 80 and minimum x -16.
            Assert.Equal(new Vector4(32, 64, 80, -16), map.GetEdges());
        }

        [Fact]
        public void TileTree_ReturnsTheTilesInViewAndCullsTheRest()
        {
            List<Tile> tiles = new List<Tile>();
            // 32 by 32 tiles of 16 px exactly fill the tree's 512 by 512 bounds.
            for (int x = 0; x < 32; x++)
                for (int y = 0; y < 32; y++)
                    tiles.Add(new Tile(1, new Vector2(x * 16, y * 16)));
            TileTree tree = new TileTree(new Rectangle(0, 0, 512, 512), tiles, 20, 64, new Rectangle(0, 0, 16, 16));

            Rectangle view = new Rectangle(100, 100, 50, 50);
            List<Tile> seen = new List<Tile>();
            tree.GetTiles(ref view, ref seen);
            // Every tile touching the view must be returned. Extra tiles are allowed, but only
            // within 128 px of the view, so culling is loose but bounded.
            Rectangle near = new Rectangle(view.X - 128, view.Y - 128, view.Width + 256, view.Height + 256);
            Assert.All(tiles.Where(t => new Rectangle((int)t.Position.X, (int)t.Position.Y, 16, 16).Intersects(view)), t => Assert.Contains(t, seen));
            Assert.All(seen, t => Assert.True(near.Contains(t.Position)));

            // One view covers the whole map and must return all 1024 tiles. The other lies
            // entirely outside and must return none.
            Rectangle all = new Rectangle(-10, -10, 600, 600), away = new Rectangle(2000, 2000, 50, 50);
            List<Tile> everything = new List<Tile>(), nothing = new List<Tile>();
            tree.GetTiles(ref all, ref everything);
            tree.GetTiles(ref away, ref nothing);
            Assert.Equal(tiles.Count, everything.Count);
            Assert.Empty(nothing);
        }

        [Fact]
        public void Insert_IntoASplitTree_IsFoundByAViewOverPartOfIt()
        {
            List<Tile> tiles = Enumerable.Range(0, 1024).Select(i => new Tile(1, new Vector2(i % 32 * 16, i / 32 * 16))).ToList();
            TileTree tree = new TileTree(new Rectangle(0, 0, 512, 512), tiles, 20, 64, new Rectangle(0, 0, 16, 16));
            // Inserted after construction into a tree that already holds 1024 tiles.
            // Assert.Contains with a new Tile instance relies on Tile comparing by id and
            // position.
            tree.Insert(new Tile(2, new Vector2(104, 104)));

            Rectangle view = new Rectangle(100, 100, 50, 50);
            List<Tile> seen = new List<Tile>();
            tree.GetTiles(ref view, ref seen);
            Assert.Contains(new Tile(2, new Vector2(104, 104)), seen);
        }

        [Fact]
        public void AddLayer_AddsALayerOnTheMapGridThatGetLayerFinds()
        {
            Tilemap map = MapWithLayers("Town");

            Assert.Equal("Town", map.GetLayer(0).TilesetName);
            // A new layer takes the map's grid. Indices past either end give null, not an
            // exception.
            Assert.Equal(map.Grid, map.GetLayer(0).Grid);
            Assert.Null(map.GetLayer(1));
            Assert.Null(map.GetLayer(-1));
        }

        /// <summary>
        /// Positions snap down to the 16 px cell: 20,37 goes to 16,32; -5,-20 goes to -16,-32,
        /// which is flooring and not truncation toward zero. With the map at 8,8, position 30 lies
        /// 22 px into the map, which is cell 1, stored as 16, so tile positions are relative to the
        /// map.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 20, 37, 16, 32)]
        [InlineData(0, 0, -5, -20, -16, -32)]
        [InlineData(0, 0, -16, -32, -16, -32)]
        [InlineData(8, 8, 30, 30, 16, 16)]
        public void SetTile_PlacesTheTileInTheGridCellUnderThePosition(float mapX, float mapY, float x, float y, float cellX, float cellY)
        {
            Tilemap map = MapWithLayers("A");
            map.Position = new Vector2(mapX, mapY);

            map.setTile(0, 3, new Vector2(x, y));

            Assert.Equal(new Tile(3, new Vector2(cellX, cellY)), Assert.Single(map.GetLayer(0).Tiles));
        }

        [Fact]
        public void SetTile_ReplacesTheTileInItsCellAndANegativeIdErasesIt()
        {
            Tilemap map = MapWithLayers("A");
            // 4,4 and 10,10 fall in the same cell, so the second call replaces the first tile. A
            // negative id at 0,0 removes it.
            map.setTile(0, 3, new Vector2(4, 4));

            map.setTile(0, 7, new Vector2(10, 10));
            Assert.Equal(7, Assert.Single(map.GetLayer(0).Tiles).TileID);

            map.setTile(0, -1, new Vector2(0, 0));
            Assert.Empty(map.GetLayer(0).Tiles);
        }

        [Fact]
        public void SetTiles_PlacesASelectedBlockOfTheTilesetAtThePosition()
        {
            TestGame.Run(() =>
            {
                // A 64 px wide sheet of 16 px tiles holds 4 tiles per row, so ids 5, 6, 9 and 10
                // form a 2 by 2 block: rows 1 to 2, columns 1 to 2.
                Tileset tileset = new Tileset("A", Flat(64, 64, Color.White), new Vector2(16, 16));
                Tilemap map = MapWithLayers("A");

                // The anchor 40,40 snaps to 32,32. Each tile keeps its offset within the block,
                // and they are expected in row order.
                map.setTiles(0, new List<int> { 5, 6, 9, 10 }, new Vector2(40, 40), tileset);

                Assert.Equal(new[] { new Tile(5, new Vector2(32, 32)), new Tile(6, new Vector2(48, 32)),
                    new Tile(9, new Vector2(32, 48)), new Tile(10, new Vector2(48, 48)) }, map.GetLayer(0).Tiles);
            });
        }

        [Fact]
        public void SaveMap_ThenLoadMap_GivesBackTheLayersAndTiles()
        {
            TestGame.InTempFolder(() =>
            {
                Tilemap map = MapWithLayers("A", "B");
                map.setTile(0, 2, new Vector2(16, 16));
                map.setTile(1, 5, new Vector2(-32, 48));

                // Maps are named without folder or extension. The layer on layer 1 sits at a
                // negative x, so negative positions must survive the round trip too.
                Assert.True(map.SaveMap("RoundTrip"));
                Tilemap loaded = Tilemap.LoadMap("RoundTrip");

                Assert.NotNull(loaded);
                Assert.Equal(map.Grid, loaded.Grid);
                Assert.Equal(map.View, loaded.View);
                Assert.Equal(new[] { "A", "B" }, loaded.TileLayers.Select(l => l.TilesetName));
                for (int i = 0; i < 2; i++)
                    Assert.Equal(map.GetLayer(i).Tiles, loaded.GetLayer(i).Tiles);
            });
        }

        [Fact]
        public void LoadMap_OfACorruptMap_ThrowsWithTheCause()
        {
            TestGame.InTempFolder(() =>
            {
                // The root element is never closed. The test expects the thrown exception to carry
                // the XML error as an InvalidOperationException in its InnerException.
                File.WriteAllText("Content/Maps/Broken.map", "<Tilemap>");

                Assert.IsType<InvalidOperationException>(Assert.ThrowsAny<Exception>(() => Tilemap.LoadMap("Broken")).InnerException);
            });
        }

        [Fact]
        public void DrawTile_OfAnIndexPastTheLastTile_DrawsNothing()
        {
            TestGame.Run(() =>
            {
                Color[] pixels = Drawn(16, 16, batch =>
                {
                    batch.Begin();
                    // A 16 by 16 texture holds only tile 0, so index 1 is past the end. The centre
                    // pixel, 8 * 16 + 8, must stay transparent.
                    new Tileset("Red", Flat(16, 16, Color.Red)).DrawTile(new Rectangle(0, 0, 16, 16), Vector2.Zero, 1, batch);
                    batch.End();
                });

                Assert.Equal(Color.Transparent, pixels[8 * 16 + 8]);
            });
        }

        [Fact]
        public void DrawLayer_DrawsOnlyThatLayer()
        {
            TestGame.Run(() =>
            {
                List<Tileset> tilesets = new List<Tileset> { new Tileset("Red", Flat(16, 16, Color.Red)), new Tileset("Blue", Flat(16, 16, Color.Blue)) };
                Tilemap map = MapWithLayers("Red", "Blue");
                // The red tile on layer 0 covers x 0 to 15, and the blue tile on layer 1 covers x
                // 16 to 31.
                map.setTile(0, 0, new Vector2(0, 0));
                map.setTile(1, 0, new Vector2(16, 0));

                Color[] pixels = Drawn(32, 16, batch => map.DrawLayer(1, tilesets, batch));

                // Pixel (8,8) lies in the red cell and must stay transparent because layer 0 is
                // not drawn. Pixel (24,8) lies in the blue cell.
                Assert.Equal(Color.Transparent, pixels[8 * 32 + 8]);
                Assert.Equal(Color.Blue, pixels[8 * 32 + 24]);
            });
        }
    }
}
