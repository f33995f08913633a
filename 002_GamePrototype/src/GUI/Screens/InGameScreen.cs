/*
 * Runs a level in play by passing every update and draw to a GameWrapper built in PrepareLevel.
 * PrepareLevel must be called before the first Update or Draw, because both use the wrapper
 * without a null check. Escape or the gamepad Back button suspends this screen and opens the
 * shared DialogueScreen with the options menu. On a later update the screen reads the dialogue's
 * result string. If the exit item was chosen, it hides itself, shows the main menu, disposes the
 * wrapper and switches to menu music.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameEngine.LevelGeneration;
using GameEngine.Helpers;
using GameEngine.ScreenSystem;
using Microsoft.Xna.Framework.Input;
using GameEngine.Xml;
using GamePrototype.GameLogic;

namespace GamePrototype.GUI.Screens
{
    public class InGameScreen : GameScreen
    {
        private const string menuDialogueText = "Game Options";

        public int Difficulty { get; set; }
        public int PlayerCount { get; set; }
        public int CurrentLevel { get; set; }
        public ControllerType[] JoinedPlayers { get; set; }
        public PlayerControl Controls { get; set; }

        private Color backgroundColor = Color.White;
        private GameWrapper gameWrapper;

        private string[] menuItems = new string[] { "Resume Game", "Exit to Main Menu" };

        public InGameScreen(string id, ScreenController controller, Microsoft.Xna.Framework.Game game) : base(id, controller, game) { }

        public void PrepareLevel(LevelGenerator levelGenerator)
        {
            // Controls, JoinedPlayers, Difficulty and CurrentLevel must be assigned before this
            // call; a null Controls throws here because its Controls member is read.
            gameWrapper = new GameWrapper(content, JoinedPlayers, Difficulty, Controls.Controls, levelGenerator, CurrentLevel, controller, Game);
            gameWrapper.Initialize(Game.GraphicsDevice);
        }

        #region Settings Menu Functions
        public override void Initialize(GraphicsDevice graphics) {}


        public override void LoadContent(GraphicsDeviceManager graphics){}
        #endregion

        public override void Update(GameTime gameTime)
        {
            DialogueScreen ds = (DialogueScreen)controller.GetScreen("DialogueScreen");
            if (ds.DialogueResult != "")
            {
                // The result is the owner id, dialogue title and chosen item joined by '|', so
                // with these values the exit choice is "InGameScreen|Game Options|Exit to Main
                // Menu".
                if (ds.DialogueResult == "InGameScreen" + "|" + menuDialogueText + "|" + menuItems[1])
                {
                    controller.SetHiddenScreen("InGameScreen");
                    controller.SetActiveScreen("MainMenuScreen");

                    gameWrapper.Dispose();
                    AudioManager.PlayMusic(Game1.MUSIC_MENU);
                    ds.DialogueResult = "";
                    return;
                }
                // Any other result, such as Resume Game, is only cleared, and play continues
                // below.
                ds.DialogueResult = "";
            }

            if (InputState.KeyPressed(Keys.Escape) || InputState.ButtonPressedOnAnyGamePad(Buttons.Back))
            {
                controller.SetInactiveScreen("InGameScreen");
                // The owner id passed here becomes the prefix that the result check above compares
                // against.
                ds.SetDialogueData(menuDialogueText, menuItems, "InGameScreen", 0);
                controller.SetActiveScreen("DialogueScreen");
            }
            gameWrapper.Update(gameTime);
        }

        public override void Draw(GameTime gameTime, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            graphics.Clear(backgroundColor);
            this.gameWrapper.Draw(gameTime, graphics, spriteBatch, spriteFont);
        }
 
    }
}
