/*
 * Runs the graphics options menu. It keeps a pending fullscreen flag and resolution index, which
 * start from Game1's current values when AboutToShow runs. Up, Down and Enter edit these pending
 * values, and Game1 changes only through the Apply button or the Yes answer to the "Apply?"
 * prompt. To ask a question, it deactivates itself, loads the shared DialogueScreen with a prompt,
 * the options and its own id, and activates it. On a later Update it reads the answer back as
 * "screenId|prompt|choice" and clears it. Draw stacks the header, the two setting rows and the
 * buttons from the top by passing a running yPos through each helper.
 */
#region Using Statements
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameEngine.ScreenSystem;
#endregion

namespace GamePrototype.GUI.Screens
{
    class ConfigureGraphicsOptionsScreen : GameScreen
    {
        /// <summary>
        /// GetDataFile joins this name onto the directory of the executing assembly.
        /// </summary>
        public static string GraphicsSettingsFilename = "Graphicssettings.dat";
        /// <summary>
        /// Ranges from 0 to 3: 0 is the screen-mode row, 1 is the resolution row, and 2 and 3 are
        /// the buttons. Update wraps it at both ends.
        /// </summary>
        private int currentMenuItem = 0;
        private Color backgroundColor = Color.Black;
        private Color textsColor = Color.Gray;
        private Color headerColor = Color.CornflowerBlue;

        private Color menuItemsColor = Color.CornflowerBlue;
        private Color menuItemsSelectedColor = Color.White;

        private const float headerScale = 2.0f;
        private const float spaceMenuPadding = 80f;
        private const float spaceBetweenMenuItems = 15f;
        private const float spaceFromControlsToButtons = 20f;
        private const float spaceBetweenButtons = 15f;

        private const float menuScale = 1.4f;
        private const float buttonScale = 1.7f;

        private const string header = "Configure Graphics";
        private const string fullscreenLabel = "Screen mode:";
        private const string screenresLabel = "Resolution:";
        private string[] fullscreenOptions = {"Full Screen", "Window"};
        /// <summary>
        /// Indices here are the values of screenres and the dialogue's CurrentIndex.
        /// DrawMenuResolution indexes this array with screenres, so screenres must stay within 0 to
        /// 8.
        /// </summary>
        private string[] screenresOptions = { "640x400 (wide)", "640x480", "800x600", "1024x768", "1280x768 (wide)", "1280x1024", "1400x1050", "1680x1050 (wide)", "1920x1080 (wide)" };
        private string[] buttonTexts = { "Apply settings", "Back to Main Menu" };
        private string[] saveOptions = { "Yes", "No" };
        /// <summary>
        /// Number of setting rows before the buttons. Button i has menu index buttonCountOffset +
        /// i, so "Apply settings" is 2 and "Back to Main Menu" is 3.
        /// </summary>
        private const int buttonCountOffset = 2;

        /// <summary>
        /// Used both as the dialogue prompt and as the value matched against the second field of
        /// the dialogue result, so the two stay in step.
        /// </summary>
        private const string saveText = "Apply?";
        private Texture2D texture;
        /// <summary>
        /// Pending values. They may differ from Game1's FullScreen and ScreenResolution until
        /// applied, and the Back and Escape paths compare against them.
        /// </summary>
        private bool fullscreen;
        private int screenres;

        public ConfigureGraphicsOptionsScreen(string id, ScreenController controller, Game1 game)
            : base(id, controller, game)
        { }

        public override void LoadContent(GraphicsDeviceManager graphics)
        {
            texture = new Texture2D(graphics.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
            texture.SetData(new[] { Color.White });
        }

        public override void Initialize(GraphicsDevice graphics)
        {
        }

        /// <summary>
        /// Call this before activating the screen, as MainMenuScreen does. Otherwise the pending
        /// values keep leftovers from the last visit, and the change check on Back or Escape
        /// compares stale data.
        /// </summary>
        public void AboutToShow()
        {
            fullscreen = (Game as Game1).FullScreen;
            screenres = (Game as Game1).ScreenResolution;
        }

        public override void Update(GameTime gameTime)
        {
            // Looked up by id every frame, because this screen both opens the dialogue and
            // consumes its result.
            DialogueScreen dialogueScreen = (DialogueScreen)controller.GetScreen("DialogueScreen");
            bool playSound = false;


            // Check, if we were switching into this state after having selected something in the dialoguescren
            if (dialogueScreen.DialogueResult != "")
            {
                // A result such as "ConfigureGraphicsOptionsScreen|Resolution:|800x600" splits
                // into the owner id, the prompt, and the chosen option text.
                string[] r = dialogueScreen.DialogueResult.Split('|');
                if (r[0] == "ConfigureGraphicsOptionsScreen")
                {
                    string[] menuId = r[1].Split(':');
                    if (r[1] == screenresLabel)
                    {
                        // Takes the dialogue's index instead of parsing the text. Choosing
                        // "800x600" gives screenres 2.
                        screenres = dialogueScreen.CurrentIndex;
                    }
                    else if (r[1] == saveText)
                    {
                        // Yes writes the pending values into Game1, reinitializes graphics, and
                        // returns to the main menu. No returns without touching Game1.
                        if (r[2] == saveOptions[0])
                        {
                            (Game as Game1).FullScreen = fullscreen;
                            (Game as Game1).ScreenResolution = screenres;
                            (Game as Game1).ReinitializeGraphics();
                            controller.SetHiddenScreen("ConfigureGraphicsOptionsScreen");
                            controller.SetActiveScreen("MainMenuScreen");
                        }
                        if (r[2] == saveOptions[1])
                        {
                            controller.SetHiddenScreen("ConfigureGraphicsOptionsScreen");
                            controller.SetActiveScreen("MainMenuScreen");
                        }
                    }
                }
                // Clears the result once it has been read, so the same answer is not processed
                // again on the next frame.
                dialogueScreen.DialogueResult = "";
            }
            

            // A single item was selected
            if (InputState.KeyPressed(Keys.Enter) || InputState.ButtonPressedOnAnyGamePad(Buttons.A))
            {
                // Configure fullscreen
                if (currentMenuItem == 0)
                {
                    // Only flips the pending flag. Nothing reaches Game1 until Apply or a Yes.
                    fullscreen = !fullscreen;
                }
                // Configure screen resolution
                else if (currentMenuItem == 1)
                {
                    controller.SetInactiveScreen("ConfigureGraphicsOptionsScreen");
                    // Passes the current screenres as the start index, so the dialogue opens with
                    // the current resolution highlighted. The own id makes the dialogue return
                    // control here.
                    dialogueScreen.SetDialogueData(screenresLabel, screenresOptions, "ConfigureGraphicsOptionsScreen", screenres);
                    controller.SetActiveScreen("DialogueScreen");
                }
                else if (currentMenuItem == 2)
                {
                    (Game as Game1).FullScreen = fullscreen;
                    (Game as Game1).ScreenResolution = screenres;
                    (Game as Game1).ReinitializeGraphics();
                }
                // Go back to main menu 
                else if (currentMenuItem == 3)
                {

                    // Leaves directly only when the pending values equal Game1's. Otherwise it
                    // asks "Apply?" with index 0, "Yes", preselected.
                    if (((Game1)Game).FullScreen == fullscreen &&
                        ((Game1)Game).ScreenResolution == screenres)
                    {
                        controller.SetHiddenScreen("ConfigureGraphicsOptionsScreen");
                        controller.SetActiveScreen("MainMenuScreen");
                    }
                    else
                    {
                        controller.SetInactiveScreen("ConfigureGraphicsOptionsScreen");
                        dialogueScreen.SetDialogueData(saveText, saveOptions, "ConfigureGraphicsOptionsScreen", 0);
                        controller.SetActiveScreen("DialogueScreen");
                    }
                }

            }

            if (InputState.KeyPressed(Keys.Up) || InputState.ButtonPressedOnAnyGamePad(Buttons.DPadUp))
            {
                playSound = true;
                currentMenuItem--;
                if (currentMenuItem == -1)
                {
                    // Wraps from the top row to the last button: 2 + 2 - 1 = 3.
                    currentMenuItem = buttonCountOffset + buttonTexts.Count() - 1;
                }
            }
            if (InputState.KeyPressed(Keys.Down) || InputState.ButtonPressedOnAnyGamePad(Buttons.DPadDown))
            {
                playSound = true;
                currentMenuItem++;
                // Moving down past index 3 reaches 4, which wraps to 0.
                if (currentMenuItem == buttonCountOffset + buttonTexts.Count())
                {
                    currentMenuItem = 0;
                }
            }
            // Escape follows the same rules as the "Back to Main Menu" button.
            if (InputState.KeyPressed(Keys.Escape))
            {
                if (((Game1)Game).FullScreen == fullscreen &&
                    ((Game1)Game).ScreenResolution == screenres)
                {
                    controller.SetHiddenScreen("ConfigureGraphicsOptionsScreen");
                    controller.SetActiveScreen("MainMenuScreen");
                }
                else
                {
                    controller.SetInactiveScreen("ConfigureGraphicsOptionsScreen");
                    dialogueScreen.SetDialogueData(saveText, saveOptions, "ConfigureGraphicsOptionsScreen", 0);
                    controller.SetActiveScreen("DialogueScreen");
                }
            }

            // The click sound follows only Up and Down moves, not Enter.
            if (playSound)
                AudioManager.PlaySoundEffect(Game1.MENU_CLICK, Game1.MENU_CLICK_VOLUME);

        }

        public override void Draw(GameTime gameTime, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            // Each Draw helper advances yPos past what it drew, so the call order below sets the
            // vertical layout.
            float yPos = 0;
            graphics.Clear(backgroundColor);
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

            DrawHeader(spriteBatch, spriteFont, ref yPos);
            DrawMenuFullscreen(spriteBatch, spriteFont, ref yPos);
            DrawMenuResolution(spriteBatch, spriteFont, ref yPos);
            DrawButtons(spriteBatch, spriteFont, ref yPos);

            spriteBatch.End();
        }

        private void DrawHeader(SpriteBatch spriteBatch, SpriteFont spriteFont, ref float yPos)
        {
            float textStart = GUIhelper.GetHorisontalCenter(header, spriteFont, Game, headerScale);

            Vector2 pos = new Vector2(textStart, yPos);
            spriteBatch.DrawString(spriteFont, header, pos, headerColor, 0, Vector2.Zero, headerScale, SpriteEffects.None, 0);
            // With a line height of 20, the header takes 20 * 2.0 + 2 = 42 pixels.
            yPos += spriteFont.MeasureString(header).Y * headerScale + 2;
        }

        private void DrawMenuFullscreen(SpriteBatch spriteBatch, SpriteFont spriteFont, ref float yPos)
        {
            Vector2 pos = new Vector2(spaceMenuPadding, yPos);
            // Labels start 80 pixels from the left, and values start at the window's horizontal
            // middle, so the values line up in one column.
            Vector2 pos2 = new Vector2(Game.Window.ClientBounds.Width/2, yPos);
            // Only the value text is highlighted when selected; the label always uses
            // menuItemsColor.
            Color selectionColor = (currentMenuItem == 0) ? menuItemsSelectedColor : menuItemsColor;
            string text = (fullscreen) ? fullscreenOptions[0] : fullscreenOptions[1];
            spriteBatch.DrawString(spriteFont, fullscreenLabel, pos, menuItemsColor, 0, Vector2.Zero, menuScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, text, pos2, selectionColor, 0, Vector2.Zero, menuScale, SpriteEffects.None, 0);
            yPos += spriteFont.MeasureString(fullscreenLabel).Y * menuScale + 2;
        }

        private void DrawMenuResolution(SpriteBatch spriteBatch, SpriteFont spriteFont, ref float yPos)
        {
            Vector2 pos = new Vector2(spaceMenuPadding, yPos);
            Vector2 pos2 = new Vector2(Game.Window.ClientBounds.Width / 2, yPos);
            Color selectionColor = (currentMenuItem == 1) ? menuItemsSelectedColor : menuItemsColor;
            string text = screenresOptions[screenres];
            spriteBatch.DrawString(spriteFont, screenresLabel, pos, menuItemsColor, 0, Vector2.Zero, menuScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, text, pos2, selectionColor, 0, Vector2.Zero, menuScale, SpriteEffects.None, 0);
            yPos += spriteFont.MeasureString(screenresLabel).Y * menuScale + 2;
        }


        private void DrawButtons(SpriteBatch spriteBatch, SpriteFont spriteFont, ref float yPos)
        {
            // Every button uses the x position that centers the first button's text, so the
            // buttons share a left edge instead of each being centered.
            float textStart = GUIhelper.GetHorisontalCenter(buttonTexts[0], spriteFont, Game, buttonScale);

            yPos += spaceFromControlsToButtons;
            for (int i = 0; i < buttonTexts.Length; i++)
            {
                // Button i is highlighted when currentMenuItem equals 2 + i.
                Color color = (currentMenuItem == buttonCountOffset + i) ? menuItemsSelectedColor : menuItemsColor;
                spriteBatch.DrawString(spriteFont, buttonTexts[i], new Vector2(textStart, yPos), color, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 0);
                yPos += spriteFont.MeasureString(buttonTexts[i]).Y * buttonScale + spaceBetweenButtons;
            }
        }

        public void LoadGraphicsSettings()
        {
        }

        public void SaveGraphicsSettings()
        {
        }

        private string GetDataFile()
        {
            // Builds the path from the executing assembly's directory, two DirectorySeparatorChar
            // characters, and GraphicsSettingsFilename.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar + GraphicsSettingsFilename;
        }



    }
}
