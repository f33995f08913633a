/*
 * Builds the level's tile grid from a level generator and gives every tile a scene node filled
 * with random tileset content. Null cells beside tiles that are not empty get empty placeholder
 * tiles. All tiles are updated every frame. Initialize must run before Update or Draw.
 */
using System.Collections.Generic;
using GameEngine;
using GameEngine.Helpers;
using GameEngine.LevelGeneration;
using GameEngine.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GamePrototype
{
    public class LevelRenderer
    {
        private LevelGenerator levelGenerator;
        /// <summary>
        /// Indexed by array position; each tile's own X and Y are relative to the tile at
        /// LevelOffset.
        /// </summary>
        public LevelTile[,] Level;

        List<LevelTile> tiles = new List<LevelTile>();

        /// <summary>
        /// Array index of the tile whose X and Y are both 0; if several match, the last in scan
        /// order wins, and if none match it stays (0,0).
        /// </summary>
        public Point LevelOffset { get; private set; }

        public static int TilesRendered = 0;
        /// <summary>
        /// Placeholders are created during the same scan that builds real tiles, so the order of
        /// cells matters for which neighbours they see.
        /// </summary>
        public void Initialize(GraphicsDevice graphics, ContentManager content, LevelGenerator levelGenerator )
        {
            this.levelGenerator = levelGenerator;

            int cx, cy;

            Level = levelGenerator.GetLevelTileArray(out cx, out cy, 1);

            for (int x = 0; x < Level.GetLength(0); x++)
                for (int y = 0; y < Level.GetLength(1); y++)
                    if (Level[x, y] != null && Level[x, y].X == 0 && Level[x, y].Y == 0)
                        LevelOffset = new Point(x, y);

            for (int x = 0; x < Level.GetLength(0); x++)
                for (int y = 0; y < Level.GetLength(1); y++)
                    if (Level[x, y] == null)
                    {
                        // A null cell gets a placeholder only when one of its four neighbours
                        // holds a tile that is not empty. Placeholders count as empty, so they
                        // never cause further placeholders around themselves.
                        if ((x - 1 >= 0 && Level[x - 1, y] != null && !IsEmptyTile(Level[x - 1, y])) ||
                            (x + 1 < Level.GetLength(0) && Level[x + 1, y] != null && !IsEmptyTile(Level[x + 1, y])) ||
                            (y - 1 >= 0 && Level[x, y - 1] != null && !IsEmptyTile(Level[x, y - 1])) ||
                            (y + 1 < Level.GetLength(1) && Level[x, y + 1] != null && !IsEmptyTile(Level[x, y + 1])))
                        {
                            // Coordinates are made relative to the origin tile; with LevelOffset
                            // (2,1), cell (3,4) becomes tile (1,3).
                            Level[x, y] = new LevelTile(x - LevelOffset.X, y - LevelOffset.Y);
                            var node = new LevelTileNode("leveltile-(" + x + "," + y + ")");
                            Level[x, y].SceneNode = node;
                            node.IsEmpty = true;
                            node.Size = TilesetManager.CurrentTileset.TileSize;
                            node.Height = TilesetManager.CurrentTileset.Height;
                            node.Tile = Level[x, y];
                            node.LoadContent(content, graphics);
                            tiles.Add(Level[x, y]);

                        }
                    }
                    else
                    {
                        var node = new LevelTileNode("leveltile-(" + x + "," + y + ")");

                        // Ordinary tiles draw random content by tile type, and special tiles draw
                        // from the pool for their special type.
                        if (Level[x, y].SpecialType == SpecialTileNodeType.None)
                            node.ChildNodes.AddRange(TilesetManager.LoadRandomTile(Level[x, y].TileType));
                        else node.ChildNodes.AddRange(TilesetManager.LoadRandomSpecialTile(Level[x, y].SpecialType));

                        Level[x, y].SceneNode = node;
                        node.Size = TilesetManager.CurrentTileset.TileSize;
                        node.Height = TilesetManager.CurrentTileset.Height;
                        node.Tile = Level[x, y];
                        node.LoadContent(content, graphics);
                        tiles.Add(Level[x, y]);
                    }
        }

        /// <summary>
        /// Null tiles and tiles without a scene node are not counted as empty.
        /// </summary>
        public bool IsEmptyTile(LevelTile tile)
        {
            return tile != null && tile.SceneNode != null && tile.SceneNode.IsEmpty;
        }

        public void Update(GameTime gameTime, DrawInfo di)
        {
            // Updates every tile, not only those near the view; each entry has a SceneNode,
            // because Initialize assigns one before adding it.
            for (int i = 0; i < tiles.Count; i++)
            {
                tiles[i].SceneNode.Update(gameTime, di);
                Util.UpdateRecursive(tiles[i].SceneNode.ChildNodes, gameTime, di);
            }
        }
        public void Draw(GameTime gameTime, DrawInfo di, Point start)
        {
            var pts = new Point();

            // Clamps a 5 by 5 window around start to the grid; start (0,7) on a 10 by 8 grid gives
            // x 0 to 2 and y 5 to 7.
            int minx = System.Math.Max(start.X - 2, 0);
            int maxx = System.Math.Min(start.X + 2, Level.GetLength(0) - 1);
            int miny = System.Math.Max(start.Y - 2, 0);
            int maxy = System.Math.Min(start.Y + 2, Level.GetLength(1) - 1);

            for (pts.X = minx; pts.X <= maxx; pts.X++)
            {
                for (pts.Y = miny; pts.Y <= maxy; pts.Y++)
                {
                    var tile = Level[pts.X, pts.Y];
                }
            }
        }
    }
}
