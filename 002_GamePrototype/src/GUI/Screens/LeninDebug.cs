/*
 * A debug screen that generates a level and draws it as a coloured grid, with tile statistics
 * underneath. The constructor builds the first level so Draw has data before any key is pressed.
 * LoadContent creates two plain white textures that Draw tints cell by cell. Update reacts to
 * keys: Escape quits, S hands over to other screens, and Space builds a new level and refreshes
 * the tile array and its size. Draw reads that array every frame and recounts the tile types from
 * scratch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameEngine.ScreenSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameEngine.LevelGeneration;
using GameEngine.TextureGeneration;

namespace GamePrototype.GUI.Screens
{
    public class LeninDebug : GameScreen
    {
        private Texture2D tile;
        private Texture2D edge;

        /// <summary>
        /// Kept for the screen's lifetime so Space can rebuild a level with the same generator.
        /// </summary>
        private LevelGenerator lg;
        /// <summary>
        /// Grid of generated tiles indexed [x, y]; null cells are drawn black. levelWidth and
        /// levelHeight are its bounds and are set in the same call.
        /// </summary>
        private LevelTile[,] theLevel;

        private int levelWidth;
        private int levelHeight;

        /// <summary>
        /// Passed to the generator both at construction and on every Space rebuild.
        /// </summary>
        private int AverageTilecount = 75;

        private int AllowedDeviation = 25;

        /// <summary>
        /// Pixels per sub-cell. Each level cell is drawn as 3 by 3 squares of this size, so 4 gives
        /// 12-pixel cells.
        /// </summary>
        private int scale = 4;

        private BloodGenerator bg;
        
        public LeninDebug(string id, ScreenController controller, Game game)
            : base(id, controller, game)
        {
            lg = new LevelGenerator(AverageTilecount, AllowedDeviation);
            theLevel = lg.GetLevelTileArray(out levelWidth, out levelHeight);
        }

        public override void LoadContent(GraphicsDeviceManager graphics)
        {
            // Both textures are filled with Vector4.One, plain white, so the Color passed to each
            // SpriteBatch.Draw call decides the colour shown. This one covers a whole cell, 12 by
            // 12 at scale 4.
            tile = new Texture2D(graphics.GraphicsDevice, 3*scale, 3*scale, false, SurfaceFormat.Vector4);
            Vector4[] pixels = new Vector4[3 * scale* (3 * scale)];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = Vector4.One;
            }
            tile.SetData<Vector4>(pixels);

            // One sub-cell square, 4 by 4 at scale 4, used for the centre mark and the walls.
            edge = new Texture2D(graphics.GraphicsDevice, scale, scale, false, SurfaceFormat.Vector4);
            Vector4[] pixels2 = new Vector4[scale * scale];
            for (int i = 0; i < pixels2.Length; i++)
            {
                pixels2[i] = Vector4.One;
            }
            edge.SetData<Vector4>(pixels2);

            bg = new BloodGenerator(graphics.GraphicsDevice);
        }

        public override void Update(GameTime gameTime)
        {
            // Game.Exit ends the whole game, not only this screen.
            if (InputState.KeyPressed(Keys.Escape)) Game.Exit();
            if (InputState.KeyPressed(Keys.S))
            {
                controller.SetHiddenScreen("GenerateLevelScreen");
                controller.SetActiveScreen("MainGameScreen");
            }
            if (InputState.KeyPressed(Keys.R))
            {
                lg.PositionPoints(0x4);
                List<LevelTile> t = new List<LevelTile>();
                foreach (var v in lg.CreatedTiles)
                {
                    if (v.IsPointOfInterest)
                    {
                        t.Add(v);
                    }
                }
            }
            if (InputState.KeyPressed(Keys.Space))
            {
                // Rebuilds with the same size settings, places points again, then re-reads the
                // array. The out values update levelWidth and levelHeight, so Draw's loops and
                // centring follow the new size.
                lg.ConstructLevel(AverageTilecount, AllowedDeviation);
                lg.PositionPoints(0x4);
                theLevel = lg.GetLevelTileArray(out levelWidth, out levelHeight);
            }
        }

        public override void Draw(GameTime gameTime, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            graphics.Clear(Color.CornflowerBlue);
            spriteBatch.Begin();

            // bepaal het middelpunt
            int xStart = Game.Window.ClientBounds.Width / 2 - levelWidth * scale * 3 / 2;
            // Half the window size minus half the grid's pixel size. With an 800-pixel window, 20
            // cells and scale 4, the grid is 240 pixels wide, so xStart = 400 - 120 = 280.
            int yStart = Game.Window.ClientBounds.Height / 2 - levelHeight * scale * 3 / 2;

            int edgecount = 0;

            // Counts per tile type, with slots 0 to 4 for End, Hallway, Corner, Tintersection and
            // Crossing. It is rebuilt every frame, so the text matches the level currently shown.
            int[] tileTypeCounter = new int[5];
            
            for (int x = 0; x < levelWidth; x++)
            {
                for (int y = 0; y < levelHeight; y++)
                {
                    // teken tegel
                    if (theLevel[x, y] == null)
                    {
                        // Empty grid cell: a black block with no walls and no count.
                        spriteBatch.Draw(tile, new Vector2(xStart + scale * (x * 3), yStart + scale * (y * 3)), Color.Black);
                    }
                    else
                    {
                        if (theLevel[x, y].IsPointOfInterest)
                        {
                            // Points of interest are red; other tiles are white.
                            spriteBatch.Draw(tile, new Vector2(xStart + scale * (x * 3), yStart + scale * (y * 3)), Color.Red);
                        }
                        else
                        {
                            spriteBatch.Draw(tile, new Vector2(xStart + scale * (x * 3), yStart + scale * (y * 3)), Color.White);
                        }

                        // Every real tile gets a blue centre square at sub-cell (1, 1) of its 3 by
                        // 3 block.
                        spriteBatch.Draw(edge, new Vector2(xStart + scale * (x * 3 + 1), yStart + scale * (y * 3 + 1)), Color.Blue);

#region Walls
                        // teken muren
                        if (theLevel[x, y].TopEdge == EdgeState.Edge)
                        {
                            // Each wall sits on the middle sub-cell of its side: top at (1, 0),
                            // right at (2, 1), bottom at (1, 2) and left at (0, 1).
                            spriteBatch.Draw(edge, new Vector2(xStart + scale * (x * 3 + 1), yStart + scale * (y * 3)), Color.Blue);
                        }
                        if (theLevel[x, y].RightEdge == EdgeState.Edge)
                        {
                            spriteBatch.Draw(edge, new Vector2(xStart + scale * (x * 3 + 2), yStart + scale * (y * 3 + 1)), Color.Blue);
                        }
                        if (theLevel[x, y].BottomEdge == EdgeState.Edge)
                        {
                            spriteBatch.Draw(edge, new Vector2(xStart + scale * (x * 3 + 1), yStart + scale * (y * 3 + 2)), Color.Blue);
                        }
                        if (theLevel[x, y].LeftEdge == EdgeState.Edge)
                        {
                            spriteBatch.Draw(edge, new Vector2(xStart + scale * (x * 3), yStart + scale * (y * 3 + 1)), Color.Blue);
                        }
#endregion

                        // Adds 1 to 4 to edgecount by type: End 1, Hallway and Corner 2,
                        // Tintersection 3, Crossing 4. Any other type is neither counted nor
                        // weighted.
                        switch (theLevel[x, y].TileType)
                        {
                            case TileType.End:
                                edgecount+=1;
                                tileTypeCounter[0]++;
                                break;
                            case TileType.Hallway:
                                edgecount += 2;
                                tileTypeCounter[1]++;
                                break;
                            case TileType.Corner:
                                edgecount += 2;
                                tileTypeCounter[2]++;
                                break;
                            case TileType.Tintersection:
                                edgecount += 3;
                                tileTypeCounter[3]++;
                                break;
                            case TileType.Crossing:
                                edgecount += 4;
                                tileTypeCounter[4]++;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            float textScale = 0.7f;
            // Splits the window width into nine columns for the status line. Labels go at columns
            // 1 and 3 to 8, the tile count sits at a fixed 15 pixels, and column 2 stays empty.
            int textSpace = Game.Window.ClientBounds.Width / 9;
           
            // The count comes from the generator's CreatedTiles list, not from the cells drawn
            // above.
            spriteBatch.DrawString(spriteFont, "Tilecount: " + lg.CreatedTiles.Count, new Vector2(15, Game.Window.ClientBounds.Height - 30), Color.White, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Edgecount: " + edgecount, new Vector2(textSpace, Game.Window.ClientBounds.Height - 30), Color.White, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Tile type counts: ", new Vector2(textSpace*3, Game.Window.ClientBounds.Height - 30), Color.White, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Ends: " + tileTypeCounter[0], new Vector2(textSpace * 4, Game.Window.ClientBounds.Height - 30), Color.White, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Hallways: " + tileTypeCounter[1], new Vector2(textSpace * 5, Game.Window.ClientBounds.Height - 30), Color.White, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Corners: " + tileTypeCounter[2], new Vector2(textSpace * 6, Game.Window.ClientBounds.Height - 30), Color.White, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "T-intersections: " + tileTypeCounter[3], new Vector2(textSpace * 7, Game.Window.ClientBounds.Height - 30), Color.White, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Crossings: " + tileTypeCounter[4], new Vector2(textSpace * 8, Game.Window.ClientBounds.Height - 30), Color.White, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
           
            spriteBatch.End();
        }

        public override void Initialize(GraphicsDevice graphics)
        {
            
        }
    }
}
