/*
 * Shows the briefing between levels, or a closing credits page once CurrentLevel reaches the level
 * count. The briefing is a title, a map of a freshly generated level marking the start and two
 * exits, a short story text and a continue prompt. Prepare must run before the screen is drawn,
 * because it builds the LevelGenerator that the map is read from. Confirming sets showLoading, and
 * the next Draw shows a loading message and sets hasShowedLoading. The Update after that copies
 * the settings and controls into InGameScreen, hands it the generator and switches to it, so the
 * loading text stays on screen while the level is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameEngine;
using GameEngine.ScreenSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameEngine.LevelGeneration;
using GameEngine.Xml;
using GameEngine.Helpers;
using Microsoft.Xna.Framework.Content;

namespace GamePrototype.GUI.Screens
{
    public class StatusScreen : GameScreen
    {
        /// <summary>
        /// Levels are numbered 0 to 2; a CurrentLevel of 3 or more selects the completion page and
        /// enables Escape to the main menu.
        /// </summary>
        private const int NUMBER_OF_LEVELS = 3;

        private const string END_TEXT = "The End...";
        private const string END_END_TEXT = "Thank you for playing. Press Escape to return to main menu.";
        private const string CONTINUE_TEXT = "Press Enter or GamePad StartButton to Continue...";

        private const string MAP_HELP_PLAYER = "You are here";
        private const string MAP_HELP_EXITS = "Possible exits";
        private const float MAP_HELP_SCALE = 1.0f;
        private const float MAP_HELP_PADDING = 50f;
        private const int MAP_ARROWS_WIDTH = 1;

        /// <summary>
        /// Indexed by CurrentLevel, so there must be one entry for every level below
        /// NUMBER_OF_LEVELS.
        /// </summary>
        private readonly string[] LEVEL_TITLES = new string[] {
            "Level 1: The Beginning",
            "Level 2: The Center of Action",
            "Level 3: The Final Battle"
        };

        private readonly string[] GAME_COMPLETED_TEXT = new string[] {
            "You completed the game. Congratulations!",
            "This game was made as a university semester",
            "project by group team01, Department of ",
            "Computer Science, Example University, fall 2008.",
            "",
            "- Alex, Sam, Kim, Lee and Max."
        };

        /// <summary>
        /// One row per level with three lines each; DrawLevelTexts draws every column of the
        /// CurrentLevel row.
        /// </summary>
        private readonly string[,] LEVEL_TEXTS = new string[,] {
            {
                "Something went wrong. Very wrong. You must get out of here. Quick.",
                "Use the experimental radar to guide you towards the exit.",
                "Harmless looking things never are... You have been partly warned."
            },
            {
                "To prevent the zombies from reaching the surface, the",
                "underground facility has been put under lock-down. You need to",
                "hurry, as there is more ground to cover on this level."
            },
            {
                "The exit is near! You only need to get to the elevator at this level",
                "to escape this place for good.",
                "Hopefully the zombies have not made it to the surface yet"
            }
        };

        #region End Colors
        private readonly Color MAP_HELP_COLOR = Color.White;
        private readonly Color TEXTS_COLOR = Color.White;
        private readonly Color LEVEL_CONTINUE_COLOR = Color.CornflowerBlue;
        private readonly Color BACKGROUND_COLOR = Color.Black;
        #endregion End Colors

        #region End Scaling
        private const float CONTINUE_TEXT_SCALE = 1.5f;
        private const float LEVEL_TITLE_SCALE = 1.8f;
        private const float LEVEL_TEXT_SCALE = 1.1f;
        private const float LEVEL_TEXT_TOP_PADDING = 60f;
        private const float SPACE_FROM_TITLE_TO_MAP = 40f;
        private const float SPACE_FROM_MAP_TO_TEXTS = 40f;
        private const float SPACE_BETWEEN_TEXTS = 10f;
        private const float SPACE_FROM_TEXTS_TO_CONTINUE = 45f;
        #endregion End Scaling

        #region End Const Variables
        private const string TILESET_FILE = "Tilesets\\Tilesets";

        private const int MAP_SIZE_FACTOR = 15;
        private const float MAP_DEVIATION_FACTOR = 0.1f;
        #endregion End Const Variables


        #region End Variables
        /// <summary>
        /// A 1x1 white texture created in LoadContent, stretched and tinted to draw the map tiles
        /// and the arrow lines.
        /// </summary>
        private Texture2D texture;
        #endregion End Variables

        #region End Properties
        public int Difficulty { get; set; }
        public int PlayerCount { get; set; }
        public int CurrentLevel { get; set; }
        public ControllerType[] JoinedPlayers { get; set; }
        #endregion End Properties

        private LevelGenerator levelGenerator;
        /// <summary>
        /// Together with hasShowedLoading this forms a two-step handshake, so that one frame of
        /// loading text is drawn before the slow level setup runs.
        /// </summary>
        private bool showLoading;
        private bool hasShowedLoading;

        public StatusScreen(string id, ScreenController controller, Microsoft.Xna.Framework.Game game) : base(id, controller, game) { }

        public void Prepare()
        {
            // Resetting both flags stops a leftover loading state from switching straight into the
            // game.
            showLoading = false;
            hasShowedLoading = false;

            // Loading tilesets
            LoadTileset(content);

            // Generating level
            int size = (CurrentLevel + 1) * MAP_SIZE_FACTOR + 10;
            // Size grows by 15 per level: levels 0, 1 and 2 give sizes 25, 40 and 55, and
            // truncating ten percent of these gives deviations 2, 4 and 5.
            int deviation = (int)(size * MAP_DEVIATION_FACTOR);
            levelGenerator = new LevelGenerator(size, deviation);
            // The level is rebuilt until twelve points can be placed, and an exception is thrown
            // after more than 1000 rebuilds.
            int requestedPoints = 12;
            int tries = 0;
            while (!levelGenerator.PositionPoints(requestedPoints))
            {
                levelGenerator.ConstructLevel(size, deviation);
                tries++;
                if (tries > 1000)
                {
                    throw new Exception("LevelGenerator has reconstructed " + tries + " times now. It must be broken.");
                }
            }
            // Removes indices from Count-3 down to 1, keeping the first and the last two points;
            // with 12 points, indices 9 to 1 go and the old 0, 10 and 11 remain. Going from the
            // top down keeps the lower indices valid while removing.
            for (int i = levelGenerator.PointsOfInterest.Count - 3; i >= 1; i--)
            {
                levelGenerator.PointsOfInterest[i].IsPointOfInterest = false;
                levelGenerator.PointsOfInterest.RemoveAt(i);
            }
            // The first survivor becomes the start and the last becomes the end; index 2 below
            // needs at least three points to remain, and DrawLevelMap shows both index 1 and index
            // 2 as exits.
            levelGenerator.PointsOfInterest[0].SpecialType = SpecialTileNodeType.Start;
            levelGenerator.PointsOfInterest[2].SpecialType = SpecialTileNodeType.End;
        }

        /// <summary>
        /// Static so that it can be called without a StatusScreen; it fills the shared
        /// TilesetManager, replacing Tiles and SpecialTiles on every call.
        /// </summary>
        public static void LoadTileset(ContentManager content)
        {
            TilesetWrapper wrapper = content.Load<TilesetWrapper>(TILESET_FILE);
            // Only the TilesetNode results of LoadTest are kept; Where filters out the other node
            // types before Cast so that the cast cannot fail.
            TilesetManager.TileSets.AddRange(XmlTest.LoadTest(wrapper.Tilesets).Where(x => x is TilesetNode).Cast<TilesetNode>());
            TilesetManager.Tiles = wrapper.Tiles;
            TilesetManager.SpecialTiles = wrapper.SpecialTiles;

            // The last tileset named Laboratory becomes current; if none matches, CurrentTileset
            // keeps its previous value.
            foreach (TilesetNode tileset in TilesetManager.TileSets)
            {
                if (tileset.Name == "Laboratory")
                    TilesetManager.CurrentTileset = tileset;
            }

        }

        #region General Functions
        public override void LoadContent(GraphicsDeviceManager graphics)
        {
            // A Vector4 pixel of all ones is opaque white, so the color passed to Draw appears
            // unchanged.
            texture = new Texture2D(graphics.GraphicsDevice, 1, 1, false, SurfaceFormat.Vector4);
            texture.SetData(new Vector4[] { Vector4.One });
        }

		public override void Initialize(GraphicsDevice graphics){}


		#endregion General Functions

        public override void Update(GameTime gameTime)
        {
            // Escape leaves only from the completion page; during a level briefing it is ignored.
            if (InputState.KeyPressed(Keys.Escape) && CurrentLevel >= NUMBER_OF_LEVELS)
            {
                controller.SetHiddenScreen("StatusScreen");
                controller.SetActiveScreen("MainMenuScreen");
            }

            // Enter is ignored while Left Alt is held, so Alt+Enter does not start a level; this
            // only turns on the loading message, and the switch itself waits until after a draw.
            if (((InputState.KeyPressed(Keys.Enter) && InputState.IsKeyUp(Keys.LeftAlt)) || InputState.ButtonPressedOnAnyGamePad(Buttons.Start)) && CurrentLevel < NUMBER_OF_LEVELS)
            {
                showLoading = true; //trigger loading screen to load before game
            }

            // Draw sets this only after it has rendered the loading text, so PrepareLevel runs
            // while that frame is already shown.
            if (hasShowedLoading)
            {
                // Player controls are loaded into ConfigureControlsScreen and then copied into the
                // game screen, because PrepareLevel reads them.
                ConfigureControlsScreen ccs = (ConfigureControlsScreen)controller.GetScreen("ConfigureControlsScreen");
                ccs.LoadPlayerControls();
                InGameScreen gs = (InGameScreen)controller.GetScreen("InGameScreen");
                gs.Controls = ccs.GetControls();
                gs.PlayerCount = PlayerCount;
                gs.JoinedPlayers = JoinedPlayers;
                gs.Difficulty = Difficulty;
                gs.CurrentLevel = CurrentLevel;
                // Every property above must be set before this call, because PrepareLevel passes
                // them on to the GameWrapper.
                gs.PrepareLevel(levelGenerator);

                controller.SetHiddenScreen("StatusScreen");
                controller.SetActiveScreen("InGameScreen");

                // Both flags are cleared so that returning to this screen shows the briefing again
                // instead of reloading at once.
                showLoading = false;
                hasShowedLoading = false;
                AudioManager.StopMusic();
            }
        }

        public override void Draw(GameTime gameTime, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            graphics.Clear(BACKGROUND_COLOR);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            if (!showLoading)
            {

                if (CurrentLevel < NUMBER_OF_LEVELS)
                {
                    // Each helper returns the y just below what it drew, so the sections stack
                    // from top to bottom: title, map, story text, then the continue prompt.
                    float level_info_ypos = DrawLevelTitle(graphics, spriteBatch, spriteFont);
                    float text_tex_ypos = DrawLevelMap(level_info_ypos, graphics, spriteBatch, spriteFont);
                    float continue_text_ypos = DrawLevelTexts(text_tex_ypos, graphics, spriteBatch, spriteFont);
                    DrawContinueText(continue_text_ypos, graphics, spriteBatch, spriteFont);
                }
                else
                {
                    DrawCompletedText(graphics, spriteBatch, spriteFont);
                }
            }
            else
            {
                float scale = 2f;
                string loadTxt = "Loading Game Data...";
                float xpos = GUIhelper.GetHorisontalCenter(loadTxt, spriteFont, Game, scale);
                float ypos = GUIhelper.GetVerticalCenter(loadTxt, spriteFont, Game, scale);
                spriteBatch.DrawString(spriteFont, loadTxt, new Vector2(xpos, ypos),
                    Color.YellowGreen, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                // Marks the loading text as drawn so that the next Update starts building the
                // level.
                hasShowedLoading = true;
            }
            spriteBatch.End();
        }

        //Functions to draw texts in different parts of the screen
        private float DrawLevelTitle(GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            // CurrentLevel must be 0 to 2 here; Draw only calls this while it is below
            // NUMBER_OF_LEVELS.
            string title = LEVEL_TITLES[CurrentLevel];
            float titleX = GUIhelper.GetHorisontalCenter(title, spriteFont, Game, LEVEL_TITLE_SCALE);
            spriteBatch.DrawString(spriteFont, title, new Vector2(titleX, LEVEL_TEXT_TOP_PADDING), LEVEL_CONTINUE_COLOR, 0f, Vector2.Zero, LEVEL_TITLE_SCALE, SpriteEffects.None, 0f);

            float height = spriteFont.MeasureString(title).Y * LEVEL_TITLE_SCALE;
            // For example, 60 of padding plus a 20-pixel font line at scale 1.8 gives y = 96.
            return LEVEL_TEXT_TOP_PADDING + height;
        }

        private int DrawLevelMap(float yPos, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            int levelWidth, levelHeight;
            LevelTile[,] level = levelGenerator.GetLevelTileArray(out levelWidth, out levelHeight);

            yPos += SPACE_FROM_TITLE_TO_MAP;

            // Tile size shrinks as the level grows: 22 pixels under 30 created tiles, 16 under 60,
            // otherwise 10. The under-30 check runs last so that it overrides the under-60 one.
            int tileSize = 10;
            if (levelGenerator.CreatedTiles.Count < 60)
            {
                tileSize = 16;
            }

            if (levelGenerator.CreatedTiles.Count < 30)
            {
                tileSize = 22;
            }

            int levelPixelWidth = level.GetLength(0) * tileSize;
            int levelPixelHeight = level.GetLength(1) * tileSize;
            // Centers the map horizontally; for example, 25 columns of 16-pixel tiles make 400
            // pixels, so on an 800-pixel-wide window the map starts at x = 200.
            int levelPixelX = (Game.Window.ClientBounds.Width / 2) - (levelPixelWidth / 2);
            int levelPixelY = (int)yPos;

            Point playerPoint = Point.Zero;
            List<Point> exitPoints = new List<Point>();
            for (int x = 0; x < level.GetLength(0); x++)
            {
                for (int y = 0; y < level.GetLength(1); y++)
                {
                    // Gray marks empty grid cells; occupied tiles are white, the start is red, and
                    // points 1 and 2 are green.
                    Color tileColor = Color.Gray;
                    if (level[x, y] != null)
                    {
                        if(level[x, y] == levelGenerator.PointsOfInterest[0])
                        {
                            tileColor = Color.Red;
                            playerPoint = new Point(x, y);
                        } else if (level[x, y] == levelGenerator.PointsOfInterest[1] || level[x, y] == levelGenerator.PointsOfInterest[2]) {
                            tileColor = Color.Green;
                            // exitPoints is read at indices 0 and 1 below, so both exit nodes must
                            // be found in the tile array.
                            exitPoints.Add(new Point(x, y));
                        }
                        else
                        {
                            tileColor = Color.White;
                        }
                    }
                    //Draw tile with calculated offset and tileColor
                    spriteBatch.Draw(texture, new Rectangle(x * tileSize + levelPixelX, y * tileSize + levelPixelY, tileSize, tileSize), tileColor);
                }
            }

            // The player label goes on the side nearer the start tile and the exits label on the
            // other side; for example, with 25 columns a start at x = 5 counts as left because 5 <
            // 12.
            bool isLeft = (playerPoint.X < level.GetLength(0) / 2);
            float playerPointWidth = spriteFont.MeasureString(MAP_HELP_PLAYER).X * MAP_HELP_SCALE;
            float exitPointWidth = spriteFont.MeasureString(MAP_HELP_EXITS).X * MAP_HELP_SCALE;

            // Both labels sit at the map's vertical middle; levelPixelHeight / 2 is integer
            // division.
            float mapCenterY = yPos + (levelPixelHeight / 2);

            // On the left side the label ends MAP_HELP_PADDING before the map; on the right side
            // it begins that far past the map's right edge.
            float playerPointX = (isLeft ? levelPixelX - MAP_HELP_PADDING - playerPointWidth : levelPixelX + levelPixelWidth + MAP_HELP_PADDING);
            float exitPointX = (!isLeft ? levelPixelX - MAP_HELP_PADDING - exitPointWidth : levelPixelX + levelPixelWidth + MAP_HELP_PADDING);

            //draw texts
            spriteBatch.DrawString(spriteFont, MAP_HELP_PLAYER, new Vector2(playerPointX, mapCenterY), MAP_HELP_COLOR, 0f, Vector2.Zero, MAP_HELP_SCALE, SpriteEffects.None, 0f);
            spriteBatch.DrawString(spriteFont, MAP_HELP_EXITS, new Vector2(exitPointX, mapCenterY), MAP_HELP_COLOR, 0f, Vector2.Zero, MAP_HELP_SCALE, SpriteEffects.None, 0f);

            //draw indicator arrows
            Vector2 playerStartPos = (isLeft ? new Vector2(levelPixelX - (MAP_HELP_PADDING * 0.75f) - (2 * MAP_ARROWS_WIDTH), mapCenterY + SPACE_BETWEEN_TEXTS) :
                new Vector2(levelPixelX + levelPixelWidth + (MAP_HELP_PADDING * 0.75f), mapCenterY + SPACE_BETWEEN_TEXTS));
            // The center of the start tile in screen pixels; for example, tile (5, 3) at size 16
            // lies 88 and 56 pixels from the map's top-left corner.
            Vector2 playerPointPos = new Vector2(levelPixelX + (playerPoint.X * tileSize + (tileSize / 2)), levelPixelY + (playerPoint.Y * tileSize + (tileSize / 2)));
            Vector2 playerSub = Vector2.Subtract(playerPointPos, playerStartPos);
            // Each arrow is a one-pixel-tall rectangle as long as the vector from the anchor below
            // the label to the tile center. It is rotated by the Atan2 of that vector about its
            // top-left corner, so it reaches the tile.
            Rectangle playerArrowRectangle = new Rectangle((int)playerStartPos.X, (int)playerStartPos.Y, (int)playerSub.Length(), MAP_ARROWS_WIDTH);

            // The exit arrows start on the exits label's side, the mirror image of the player
            // arrow's start.
            Vector2 exitStartPos = (!isLeft ? new Vector2(levelPixelX - (MAP_HELP_PADDING * 0.75f) - (2 * MAP_ARROWS_WIDTH), mapCenterY + SPACE_BETWEEN_TEXTS) :
                new Vector2(levelPixelX + levelPixelWidth + (MAP_HELP_PADDING * 0.75f), mapCenterY + SPACE_BETWEEN_TEXTS));
            Vector2 exitPoint1Pos = new Vector2(levelPixelX + (exitPoints[0].X * tileSize + (tileSize / 2)), levelPixelY + (exitPoints[0].Y * tileSize + (tileSize / 2)));
            Vector2 exitPoint2Pos = new Vector2(levelPixelX + (exitPoints[1].X * tileSize + (tileSize / 2)), levelPixelY + (exitPoints[1].Y * tileSize + (tileSize / 2)));
            Vector2 exitSub1 = Vector2.Subtract(exitPoint1Pos, exitStartPos);
            Vector2 exitSub2 = Vector2.Subtract(exitPoint2Pos, exitStartPos);
            Rectangle exitArrow1Rectangle = new Rectangle((int)exitStartPos.X, (int)exitStartPos.Y, (int)exitSub1.Length(), MAP_ARROWS_WIDTH);
            Rectangle exitArrow2Rectangle = new Rectangle((int)exitStartPos.X, (int)exitStartPos.Y, (int)exitSub2.Length(), MAP_ARROWS_WIDTH);

            spriteBatch.Draw(texture, playerArrowRectangle, null, MAP_HELP_COLOR, (float)Math.Atan2(playerSub.Y, playerSub.X), Vector2.Zero, SpriteEffects.None, 0f);
            spriteBatch.Draw(texture, exitArrow1Rectangle, null, MAP_HELP_COLOR, (float)Math.Atan2(exitSub1.Y, exitSub1.X), Vector2.Zero, SpriteEffects.None, 0f);
            spriteBatch.Draw(texture, exitArrow2Rectangle, null, MAP_HELP_COLOR, (float)Math.Atan2(exitSub2.Y, exitSub2.X), Vector2.Zero, SpriteEffects.None, 0f);

            // Returns the map's bottom edge; the caller adds the gap before the story text to this
            // value.
            return levelPixelY + levelPixelHeight;
        }

        private float DrawLevelTexts(float yPos, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            yPos += SPACE_FROM_MAP_TO_TEXTS;
            // Every line uses the x and the height of the first line, so the lines are
            // left-aligned at the first line's centered position rather than each being centered.
            float length = spriteFont.MeasureString(LEVEL_TEXTS[CurrentLevel, 0]).X * LEVEL_TEXT_SCALE;
            float height = spriteFont.MeasureString(LEVEL_TEXTS[CurrentLevel, 0]).Y * LEVEL_TEXT_SCALE;
            float xpos = (Game.Window.ClientBounds.Width - length) / 2;

            for (int i = 0; i < LEVEL_TEXTS.GetLength(1); i++)
            {
                spriteBatch.DrawString(spriteFont, LEVEL_TEXTS[CurrentLevel, i], new Vector2(xpos, yPos), TEXTS_COLOR, 0f, Vector2.Zero, LEVEL_TEXT_SCALE, SpriteEffects.None, 0f);
                // For example, a 20-pixel font at scale 1.1 moves down 22 + 10 = 32 pixels per
                // line.
                yPos += height + SPACE_BETWEEN_TEXTS;
            }
            return yPos;
        }

        private void DrawContinueText(float yPos, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            yPos += SPACE_FROM_TEXTS_TO_CONTINUE;
            // The prompt is centered on its own scaled width.
            spriteBatch.DrawString(spriteFont, CONTINUE_TEXT, new Vector2(GUIhelper.GetHorisontalCenter(CONTINUE_TEXT, spriteFont, Game, CONTINUE_TEXT_SCALE), yPos), LEVEL_CONTINUE_COLOR, 0f, Vector2.Zero, CONTINUE_TEXT_SCALE, SpriteEffects.None, 0f);

        }

        private void DrawCompletedText(GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            float TEXT_SCALE = LEVEL_TITLE_SCALE, GAME_TEXT_SCALE = 1.4f, TEXT_SCALE2 = 1.6f;
            // Starts 20 percent of the way down the window; for example, a 600-pixel window gives
            // y = 120.
            float topPadding = Game.Window.ClientBounds.Height * 0.2f;
            spriteBatch.DrawString(spriteFont, END_TEXT, new Vector2(GUIhelper.GetHorisontalCenter(END_TEXT, spriteFont, Game, TEXT_SCALE), topPadding), Color.YellowGreen, 0f, Vector2.Zero, TEXT_SCALE, SpriteEffects.None, 0f);

            topPadding += 130f;
            // As with the level texts, every line takes the first line's centered x and height, so
            // the lines are left-aligned under it and the empty entry only leaves a gap.
            float xpos = GUIhelper.GetHorisontalCenter(GAME_COMPLETED_TEXT[0], spriteFont, Game, GAME_TEXT_SCALE);
            float height = spriteFont.MeasureString(GAME_COMPLETED_TEXT[0]).Y * GAME_TEXT_SCALE;
            for (int i = 0; i < GAME_COMPLETED_TEXT.Length; i++)
            {
                spriteBatch.DrawString(spriteFont, GAME_COMPLETED_TEXT[i], new Vector2(xpos, topPadding), Color.YellowGreen, 0f, Vector2.Zero, GAME_TEXT_SCALE, SpriteEffects.None, 0f);
                topPadding += height + 6;
            }

            topPadding += 40f;
            // The closing instruction is centered on its own width, 40 pixels below the last
            // credit line.
            spriteBatch.DrawString(spriteFont, END_END_TEXT, new Vector2(GUIhelper.GetHorisontalCenter(END_END_TEXT, spriteFont, Game, TEXT_SCALE2), topPadding), Color.YellowGreen, 0f, Vector2.Zero, TEXT_SCALE2, SpriteEffects.None, 0f);
        }
    }
}
