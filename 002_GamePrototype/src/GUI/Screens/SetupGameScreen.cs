using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using GameEngine.ScreenSystem;

namespace GamePrototype.GUI.Screens
{
    /// <summary>
    /// The Setup Game screen, used to setup the players and difficulty level before starting a new game.
    /// </summary>
    public class SetupGameScreen : GameScreen
    {
        #region Fields

        // The title of the screen
        private const string headLine = "Game Setup";

        // Starting level and configuration:
        private int STARTING_LEVEL; // set by existing level

        // Values used in GUI element calculation:
        private const float helpTextScale = 1.2f;  // The scale of the help text at the buttom of the screen
        private const float headLineScale = 2.0f;  // The scale of the headline test at the top of the screen
        private const float spaceBetweenHeaders = 5f; // The space between the two header lines.
        private const float spaceMenuPadding = 80f; // The space between the menu texts and the selectable items
        private const float spaceBetweenMenuItems = 15f; //The space between menu items
        private const float spaceBetweenPlayers = 5f; // The space between the player join lines
        private const float menuScale = 1.4f;// The scale of the menu texts
        private const float buttonScale = 1.7f; // The scale of selected menu item.

        // Diagloues
        private const string playerDialogue = "Select Players:";
        private const string difficultyDialogue = "Select Difficulty:";
        private const string mapsizeDialogue = "Select Map Size:";

        bool showDiffPopup = true; // Getting ready for the Dialogue menu

        // Selection
        int playerSelection = 0;
        int difficultySelection = 0;

        // Colours:
        private Color headLineColor = Color.CornflowerBlue;
        private Color helpTextColor = Color.Gray;
        private Color backgroundColor = Color.Black;
        private Color textsColor = Color.Gray;
        private Color menuItemsColor = Color.CornflowerBlue;
        private Color menuItemsSelectedColor = Color.White;

        // Options:
        string[] playerOptions = new string[] { "One Player", "Two Players" };
        string[] difficultyOptions = new string[] { "Normal", "Hard", "Nightmare" };

        // Built:
        string[] menuItems;
        string[] menuTexts = new string[] 
        { 
            "Game Difficulty:", 
        };

        // Chosen:
        int numberOfPlayers;

        // Screen Control Selectors
        private int currentMenuIndex = 2;

        private List<ControllerType> joinedPlayers = new List<ControllerType>();

        // Controls
        PlayerControl controls;

        // Graphical assets:
        Texture2D texture;

        #endregion 

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="controller"> The ScreenController instance</param>
        public SetupGameScreen(string id, ScreenController controller, Game game) : base(id, controller, game)
        {
            // Set the inital strings
            SetCurrentItems();

            // Store the control class for reference 
            controls = (this.controller.GetScreen("ConfigureControlsScreen") as ConfigureControlsScreen).GetControls();
        }
        
        #endregion

        #region Methods

        /// <summary>
        /// Loads the content of this screen.
        /// </summary>
        public override void LoadContent(GraphicsDeviceManager graphics)
        {
            // Create a texture needed for drawing
            texture = new Texture2D(graphics.GraphicsDevice, 1, 1, false, SurfaceFormat.Vector4);
            texture.SetData(new Vector4[] { Vector4.One });
        }

        /// <summary>
        /// Update Logic for this screen.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            int previousMenuIndex = currentMenuIndex;

            // Are we back from a dialoge screen?
            DialogueScreen optionsScreen = (DialogueScreen)controller.GetScreen("DialogueScreen");

            if (optionsScreen.DialogueResult != "")
            {
                // Find the string back from the dialogue screen
                string[] result = optionsScreen.DialogueResult.Split(new char[] { '|' });

                // If its relevant to this screen
                if (result[0] == "SetupGameScreen")
                {
                    // Find the dialogue in the properias
                    if (result[1] == playerDialogue) // playerOptions
                    {
                        playerSelection = Array.IndexOf<string>(playerOptions, result[2]);
                    }

                    if (result[1] == difficultyDialogue)
                    {
                        difficultySelection = Array.IndexOf<string>(difficultyOptions, result[2]);

                        showDiffPopup = false;
                    }
                }

                // Reset the dialoge results
                optionsScreen.DialogueResult = "";
            }

            // Set the Difficulty BEFORE starting!
            if (showDiffPopup)
            {
                // Caleld from the screen before..
                controller.SetInactiveScreen("SetupGameScreen");
                optionsScreen.SetDialogueData(difficultyDialogue, difficultyOptions, "SetupGameScreen", difficultySelection);

                // Cahnge screen to the Dialoge screen
                controller.SetActiveScreen("DialogueScreen");
            }


            // Do we change to any menu items?
            SetCurrentItems();

            // Checks the input for desision making based on the users selection.           
            if (InputState.KeyPressed(Keys.Escape) ||
                InputState.ButtonPressedOnAnyGamePad(Buttons.B))
            {
                controller.SetHiddenScreen("SetupGameScreen");
                controller.SetActiveScreen("MainMenuScreen");
                ResetScreen();
            }

            if (InputState.KeyPressed(Keys.Enter))
            {
                if (joinedPlayers.Contains(ControllerType.Keyboard1) ||
                    joinedPlayers.Contains(ControllerType.Keyboard2))
                {
                    StartGame();
                    return;
                }
            }

            if (InputState.KeyPressed(controls.Controls[0, 4]) ||
                InputState.KeyPressed(Keys.Enter))
            {
                if (!joinedPlayers.Contains(ControllerType.Keyboard1))
                {
                    joinedPlayers.Add(ControllerType.Keyboard1);
                }
            }


            if (InputState.KeyPressed(controls.Controls[1, 4]))
            {
                if (!joinedPlayers.Contains(ControllerType.Keyboard2))
                {
                    joinedPlayers.Add(ControllerType.Keyboard2);
                }
            }

            if (InputState.ButtonPressed(PlayerIndex.One, Buttons.A))
            {
                if (joinedPlayers.Contains(ControllerType.GamePad1))
                {
                    StartGame();
                }
                else
                {
                    joinedPlayers.Add(ControllerType.GamePad1);
                }
            }

            if (InputState.ButtonPressed(PlayerIndex.Two, Buttons.A))
            {
                if (joinedPlayers.Contains(ControllerType.GamePad2))
                {
                    StartGame();
                }
                else
                {
                    joinedPlayers.Add(ControllerType.GamePad2);
                }
            }

            if (InputState.ButtonPressed(PlayerIndex.Three, Buttons.A))
            {
                if (joinedPlayers.Contains(ControllerType.GamePad3))
                {
                    StartGame();
                }
                else
                {
                    joinedPlayers.Add(ControllerType.GamePad3);
                }
            }

            if (InputState.ButtonPressed(PlayerIndex.Four, Buttons.A))
            {
                if (joinedPlayers.Contains(ControllerType.GamePad4))
                {
                    StartGame();
                }
                else
                {
                    joinedPlayers.Add(ControllerType.GamePad4);
                }
            }

            // We have selected a new item on the menu
            if (currentMenuIndex != previousMenuIndex)
            {
                // so play a sound
                AudioManager.PlaySoundEffect(Game1.MENU_CLICK, Game1.MENU_CLICK_VOLUME);
            }
        }

        private void StartGame()
        {
            // Start up new game
            StatusScreen statusScreen = (StatusScreen)controller.GetScreen("StatusScreen");
            statusScreen.PlayerCount = joinedPlayers.Count;
            statusScreen.JoinedPlayers = joinedPlayers.ToArray();
            statusScreen.Difficulty = difficultySelection + 1; // We don't use the 0 based index as level
            statusScreen.CurrentLevel = STARTING_LEVEL;
            statusScreen.Prepare(); // Setup the correct lives and misclicks before starting

            // set screen state to game screen
            controller.SetHiddenScreen("SetupGameScreen");
            controller.SetActiveScreen("StatusScreen");

            ResetScreen();
        }

        /// <summary>
        /// Resets the screen fields.
        /// </summary>
        private void ResetScreen()
        {
            // Reset fields
            joinedPlayers.Clear();
            showDiffPopup = true;
        }

        /// <summary>
        /// Draws this screens content, splits up the drawling by call to different methods, breaking it up in much more manageble tasks
        /// </summary>
        public override void Draw(GameTime gameTime, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            // Refresh the canvas, drawing a new backdrop
            graphics.Clear(backgroundColor); // backgroundColor

            // Start the SpriteBatch for this frame
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

            //draw the head line at the top of the screen
            DrawHeader(spriteBatch, spriteFont);

            // Draw the menu in the frame
            DrawMenu(spriteBatch, spriteFont);

            // End the SpriteBatch drawing... Removes all defaults "images settings" from this frame. "clean up"
            spriteBatch.End();
        }

        /// <summary>
        /// Initializes the screen coontent
        /// </summary>
        public override void Initialize(GraphicsDevice graphics)
        {
        }

        /// <summary>
        /// Helper, parses the menu options onto the screen
        /// </summary>
        private void SetCurrentItems()
        { // SetCurrentMenu

            // What we should be calling
            menuItems = new String[]
            {
                difficultyOptions[difficultySelection],
            };
        }

        /// <summary>
        /// Helper method for drawing the main header text possition 
        /// </summary>
        /// <param name="spriteBatch"></param>
        /// <param name="spriteFont"></param>
        private void DrawHeader(SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            // find the centerd X coordinate using SpritFont.MeasureString..
            float headLineXposition = GUIhelper.GetHorisontalCenter(headLine, spriteFont, this.Game, headLineScale);
            float headLineYposition = (GUIhelper.GetVerticalCenter(headLine, spriteFont, this.Game, headLineScale)) * 0.25f;

            // Create a Vector2 of the position coordinates
            Vector2 mainHeadlinePosition = new Vector2(headLineXposition, headLineYposition);

            // begins writing the Headline
            spriteBatch.DrawString(spriteFont, headLine, mainHeadlinePosition, headLineColor, 0, Vector2.Zero, headLineScale, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Helper method for drawing the menu text (not headline)
        /// </summary>
        /// <param name="spriteBatch"></param>
        /// <param name="spriteFont"></param>
        private void DrawMenu(SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            // Find text area
            float boundsWidth = 0.0f;           //Stretch width
            for (int i = 0; i < menuTexts.Length; i++)
            {
                float boundsWidthTest = spriteFont.MeasureString(menuTexts[i]).X * menuScale;
                boundsWidth = (boundsWidthTest > boundsWidth) ? boundsWidthTest : boundsWidth;
            }
            
            // Current scale difference: // Hack 
            float widestOptionWidth = spriteFont.MeasureString(difficultyOptions[2]).X * menuScale; // We measure on nightmare, as it is the wides option
            float menuItemsStretch = boundsWidth + spaceMenuPadding + widestOptionWidth;

            // Use the width and margins to calculate X possition
            float x = ((Game.Window.ClientBounds.Width - menuItemsStretch) / 2);

            // Y calcualted to fit both headlines in 1/3 or the top "HUD area
            float yStart = Game.Window.ClientBounds.Height * 0.20f;

            // Find Y based on measuring the FONTs string hight
            float menuTextHightTest = spriteFont.MeasureString(menuTexts[0]).Y * menuScale;
            float yStretch = yStart;

            // Draw Texts
            for (int i = 0; i < menuTexts.Length; i++)
            {
                spriteBatch.DrawString(
                    spriteFont,
                    menuTexts[i],
                    new Vector2(x, yStretch),
                    textsColor,
                    0f,
                    Vector2.Zero,
                    menuScale,
                    SpriteEffects.None,
                    0f);

                yStretch += spaceBetweenMenuItems + menuTextHightTest;
            }

            // Menu items:

            // Use the width and margins to calculate X position
            float xMenuItem = x + boundsWidth + spaceMenuPadding;

            for (int i = 0; i < menuItems.Length; i++)
            {
                // If we are drawing the small menu: use normal font size, if its the field option use the bigger font
                float currentScale = (i >= menuTexts.Length) ? buttonScale : menuScale;

                spriteBatch.DrawString(
                    spriteFont,
                    menuItems[i],
                    new Vector2(xMenuItem, yStart),
                    menuItemsColor,
                    0f,
                    Vector2.Zero,
                    currentScale,
                    SpriteEffects.None,
                    0f);

                // Leave extra space after the last menu item
                if (i == menuTexts.Length - 1)
                {
                    yStart += 30f + menuTextHightTest;
                }
                else
                {
                    yStart += spaceBetweenMenuItems + menuTextHightTest;
                }

            }

            // Draw the player join info:
            for (int i = 0; i < 4; i++)
            {
                // Draw the correct text for each player
                string playerInfo = "Player " + (i + 1) + ": ";

                // If player has joined
                if (i < joinedPlayers.Count)
                {
                    playerInfo += "Joined, press ";

                    int controller = (int)joinedPlayers[i];
                    if (controller < 2)
                    {
                        playerInfo += Keys.Enter;
                    }
                    else
                    {
                        playerInfo += "GamePad " + Buttons.A;
                    }

                    playerInfo += " to start the game.";
                }
                // If player hasn't joined yet
                else if (i == joinedPlayers.Count)
                {
                    // Count the total number of unjoined keyboards
                    bool hadPreviousKey = false;
                    playerInfo += "Press ";
                    if (!joinedPlayers.Contains(ControllerType.Keyboard1))
                    {
                        hadPreviousKey = true;
                        playerInfo += controls.Controls[0, 4];
                        if (!joinedPlayers.Contains(ControllerType.Keyboard2))
                            playerInfo += ", " + controls.Controls[1, 4];
                    }
                    else if (!joinedPlayers.Contains(ControllerType.Keyboard2))
                    {
                        playerInfo += controls.Controls[1, 4];
                        hadPreviousKey = true;
                    }

                    if (hadPreviousKey)
                        playerInfo += " or ";

                    playerInfo += "GamePad A";

                    playerInfo += " to join.";
                }
                // If player doesn't exist
                else
                {
                    playerInfo += " - ";
                }

                spriteBatch.DrawString(
                    spriteFont,
                    playerInfo,
                    new Vector2(x, yStart),
                    textsColor,
                    0f,
                    Vector2.Zero,
                    menuScale,
                    SpriteEffects.None,
                    0f);

                yStart += spaceBetweenPlayers + menuTextHightTest;
            }
        }

        #endregion
    }
}
