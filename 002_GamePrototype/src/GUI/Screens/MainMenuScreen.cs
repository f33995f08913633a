/*
 * Runs the root menu. It has four entries, moved through with wrapping Up and Down and chosen with
 * Enter or gamepad A. Each choice switches screens through the controller by string id. Before
 * showing the controls or graphics screen, it calls that screen's preparation method. Exiting is
 * confirmed through the shared DialogueScreen. On a later Update, the menu checks for the exact
 * result string of a "Yes" answer and quits the game.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using GameEngine.ScreenSystem;

#endregion

namespace GamePrototype.GUI.Screens
{
    public class MainMenuScreen : GameScreen
    {
        /// <summary>
        /// Vertical step in pixels between entries, used both for the spacing and for the starting
        /// y position in Draw.
        /// </summary>
        private const int spaceBetweenMenuItems = 60;
        private const float textScale = 2.0f;
        private int currentMenuIndex = 0;
        /// <summary>
        /// The order of these entries matches switch cases 0 to 3 in Update.
        /// </summary>
        private string[] menuItems = { 
                                            "Start New Game", 
                                            "Configure Keyboard",
                                            "Configure Graphics",
                                            "Exit Game" 
                                      };

        private Color menuItemColor = Color.CornflowerBlue;
        private Color menuItemSelectedColor = Color.White;
        private Color backGroundColor = Color.Black;
        
        public MainMenuScreen(string id, ScreenController controller, Game game)
            : base(id, controller, game)
        {
        }

        public override void LoadContent(Microsoft.Xna.Framework.GraphicsDeviceManager graphics)
        {
        }

        public override void Update(GameTime gameTime) 
        {
            int previousMenuIndex = currentMenuIndex;

            DialogueScreen dialogueScreen = (DialogueScreen)controller.GetScreen("DialogueScreen");
            // Compares the whole result string, so it must match the prompt "Really Exit?" and the
            // option "Yes" given to SetDialogueData below. Changing either text breaks the exit.
            if (dialogueScreen.DialogueResult == "MainMenuScreen|Really Exit?|Yes")
                Game.Exit();

            if (InputState.KeyPressed(Keys.Up) || InputState.ButtonPressedOnAnyGamePad(Buttons.DPadUp))
            {
                // Wraps from the first entry to the last.
                if (currentMenuIndex == 0)
                    currentMenuIndex = menuItems.Length - 1;
                else
                    currentMenuIndex--;
            }

            if (InputState.KeyPressed(Keys.Down) || InputState.ButtonPressedOnAnyGamePad(Buttons.DPadDown))
            {
                currentMenuIndex = (currentMenuIndex + 1)%menuItems.Length;
            }

            if (InputState.KeyPressed(Keys.Escape) || InputState.ButtonPressedOnAnyGamePad(Buttons.Back))
            {
                controller.SetHiddenScreen("MainMenuScreen");
                // Start index 1 preselects "No", so confirming straight away does not quit.
                dialogueScreen.SetDialogueData("Really Exit?", new string[] { "Yes", "No" }, "MainMenuScreen", 1);
                controller.SetActiveScreen("DialogueScreen");
            }

            // Enter is ignored while LeftAlt is held, so Alt+Enter does not select an entry.
            if ((InputState.KeyPressed(Keys.Enter) && (!InputState.IsKeyDown(Keys.LeftAlt))) || InputState.ButtonPressedOnAnyGamePad(Buttons.A))
            {
                switch (currentMenuIndex)
                {
                    case 0:
                        controller.SetHiddenScreen("MainMenuScreen");
                        controller.SetActiveScreen("SetupGameScreen");
                        break; 
                    case 1:
                        ConfigureControlsScreen configureControlsScreen = (ConfigureControlsScreen)controller.GetScreen("ConfigureControlsScreen");
                        // Loads the stored controls before the screen is shown.
                        configureControlsScreen.LoadPlayerControls();
                        controller.SetHiddenScreen("MainMenuScreen");
                        controller.SetActiveScreen("ConfigureControlsScreen");
                        break;
                    case 2:
                        ConfigureGraphicsOptionsScreen configureGraphicsOptionsScreen = (ConfigureGraphicsOptionsScreen)controller.GetScreen("ConfigureGraphicsOptionsScreen");
                        // Copies Game1's current graphics settings into the options screen before
                        // it becomes active.
                        configureGraphicsOptionsScreen.AboutToShow();
                        controller.SetHiddenScreen("MainMenuScreen");
                        controller.SetActiveScreen("ConfigureGraphicsOptionsScreen");
                        break;
                    case 3:
                        controller.SetInactiveScreen("MainMenuScreen");
                        dialogueScreen.SetDialogueData("Really Exit?", new string[] { "Yes", "No" }, "MainMenuScreen", 1);
                        controller.SetActiveScreen("DialogueScreen");
                        break;
                }
            }

            // The sound follows only a real change of selection.
            if (currentMenuIndex != previousMenuIndex)
                AudioManager.PlaySoundEffect(Game1.MENU_CLICK, Game1.MENU_CLICK_VOLUME);
        }

        public override void Draw(GameTime gameTime, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            graphics.Clear(backGroundColor);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

            // All entries use the x position that centers the first entry. The list starts (4 - 1)
            // * 60 = 180 pixels above the middle: in a 600-high window the entries sit at y = 120,
            // 180, 240 and 300.
            Vector2 screenPosition = new Vector2(GUIhelper.GetHorisontalCenter(menuItems[0], spriteFont, Game, textScale), Game.Window.ClientBounds.Height/2 - (menuItems.Length-1)*spaceBetweenMenuItems);

            for (int i = 0; i < menuItems.Length; i++)
            {
                Color selectionColor;
                if (i == currentMenuIndex)
                    selectionColor = menuItemSelectedColor;
                else
                    selectionColor = menuItemColor;
                spriteBatch.DrawString(spriteFont, menuItems[i], screenPosition, selectionColor, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
                screenPosition.Y += spaceBetweenMenuItems;
            }
            spriteBatch.End();
        }

        public override void Initialize(GraphicsDevice graphics) 
        { }
    }
}
