/*
 * Drives the game's menus the way a player would, pressing keys through GameHarness and then
 * checking which screen ids are active, along with settings read back by reflection. Each test
 * starts the program anew inside a using block, so every test begins on the main menu. The
 * keyboard test deletes the saved configuration both before and after it runs, so its first start
 * always uses the default controls. Its second start proves that Save Changes reaches the next
 * run.
 */
using System.IO;
using System.Reflection;
using GamePrototype;
using GamePrototype.GUI;
using GamePrototype.GUI.Screens;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace GameTests
{
    public class MenuTests
    {
        private static string ConfigFile
        {
            // Sits beside the game assembly. A second GameHarness reads it back on start.
            get { return Path.Combine(Path.GetDirectoryName(typeof(Game1).Assembly.Location), "Gameconfig.dat"); }
        }

        /// <summary>
        /// From the top of the main menu, Down twice reaches the graphics item and the controls
        /// item sits one above it.
        /// </summary>
        [Fact]
        public void MainMenuOpensEachItemAndExitAsksFirst()
        {
            using (GameHarness h = new GameHarness())
            {
                Assert.Equal(new[] { "MainMenuScreen" }, h.Active);
                // Music is already playing once the harness's first frame has shown the main menu.
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                h.Keys(Keys.Down, Keys.Down, Keys.Enter);
                Assert.Equal(new[] { "ConfigureGraphicsOptionsScreen" }, h.Active);
                h.Keys(Keys.Escape, Keys.Up, Keys.Enter);
                Assert.Equal(new[] { "ConfigureControlsScreen" }, h.Active);
                // The first Escape leaves the controls screen. The second, pressed on the main
                // menu, asks before exiting.
                h.Keys(Keys.Escape, Keys.Escape);
                Assert.Equal(new[] { "DialogueScreen" }, h.Active);
                // Enter on the dialog's first choice cancels the exit, so Exited is still false.
                h.Keys(Keys.Enter);
                Assert.Equal(new[] { "MainMenuScreen" }, h.Active);
                Assert.False(h.Exited);
                h.Keys(Keys.Escape, Keys.Up, Keys.Enter);
                Assert.True(h.Exited);
            }
        }

        [Fact]
        public void KeyboardConfigurationCapturesAKeyAndSavesItForTheNextStart()
        {
            File.Delete(ConfigFile);
            try
            {
                using (GameHarness h = new GameHarness())
                {
                    // A single Down from the top of the main menu opens the controls screen.
                    h.Keys(Keys.Down, Keys.Enter);
                    // Layout 1, Move Forward: capture Q.
                    h.Keys(Keys.Enter, Keys.Q);
                    // Layout 1, Turn Right takes Left, which Turn Left then loses for a free letter.
                    h.Keys(Keys.Down, Keys.Enter, Keys.Left);
                    PlayerControl controls = (PlayerControl)GameHarness.Field(h.Screens.GetScreen("ConfigureControlsScreen"), "playerControl");
                    // The first index is the layout and the second is the action, so [0, 0] is
                    // Move Forward of layout 1.
                    Assert.Equal(Keys.Q, controls.Controls[0, 0]);
                    Assert.Equal(Keys.Left, controls.Controls[0, 1]);
                    Assert.NotEqual(Keys.Left, controls.Controls[0, 3]);
                    Assert.InRange(controls.Controls[0, 3], Keys.A, Keys.Z);
                    // Up from the top row reaches the buttons: Save Changes.
                    h.Keys(Keys.Up, Keys.Up, Keys.Up, Keys.Enter);
                    Assert.True(File.Exists(ConfigFile));
                }
                using (GameHarness h = new GameHarness())
                {
                    // GetControls on a fresh start returns the Q that the first start saved.
                    PlayerControl controls = ((ConfigureControlsScreen)h.Screens.GetScreen("ConfigureControlsScreen")).GetControls();
                    Assert.Equal(Keys.Q, controls.Controls[0, 0]);
                    // Changes left unsaved are dropped when leaving with No.
                    h.Keys(Keys.Down, Keys.Enter, Keys.Enter, Keys.W, Keys.Escape);
                    Assert.Equal(new[] { "DialogueScreen" }, h.Active);
                    h.Keys(Keys.Down, Keys.Enter);
                    Assert.Equal(new[] { "MainMenuScreen" }, h.Active);
                    Assert.Equal(Keys.Q, ((ConfigureControlsScreen)h.Screens.GetScreen("ConfigureControlsScreen")).GetControls().Controls[0, 0]);
                }
            }
            finally
            {
                File.Delete(ConfigFile);
            }
        }

        [Fact]
        public void GraphicsOptionsApplyTheScreenModeAndResolution()
        {
            using (GameHarness h = new GameHarness())
            {
                h.Keys(Keys.Down, Keys.Down, Keys.Enter);
                // Full screen off, then resolution 800x600 from the list dialog.
                h.Keys(Keys.Enter, Keys.Down, Keys.Enter, Keys.Up, Keys.Enter);
                // Down then Enter applies the changes. The asserts after it read the game and the
                // back buffer, not the screen's own fields.
                h.Keys(Keys.Down, Keys.Enter);
                Assert.False(h.Game.FullScreen);
                Assert.Equal(2, h.Game.ScreenResolution);
                Assert.Equal(800, h.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
                // Leaving with a change not applied asks first.
                h.Keys(Keys.Up, Keys.Up, Keys.Enter, Keys.Escape);
                Assert.Equal(new[] { "DialogueScreen" }, h.Active);
            }
        }

        [Fact]
        public void GameSetupAsksTheDifficultyJoinsPlayersAndStartsTheBriefing()
        {
            using (GameHarness h = new GameHarness())
            {
                h.Keys(Keys.Enter);
                Assert.Equal(new[] { "DialogueScreen" }, h.Active);
                // LeftControl and W each join one player, one for each keyboard layout, so two
                // players are joined.
                h.Keys(Keys.Down, Keys.Enter, Keys.LeftControl, Keys.W);
                SetupGameScreen setup = (SetupGameScreen)h.Screens.GetScreen("SetupGameScreen");
                Assert.Equal(2, ((System.Collections.IList)GameHarness.Field(setup, "joinedPlayers")).Count);
                Assert.Equal(1, (int)GameHarness.Field(setup, "difficultySelection"));
                // Escape goes back to the main menu and empties the joined list, so players do not
                // carry over into the next setup.
                h.Keys(Keys.Escape);
                Assert.Equal(new[] { "MainMenuScreen" }, h.Active);
                Assert.Empty((System.Collections.IList)GameHarness.Field(setup, "joinedPlayers"));

                // Enter joins the first keyboard player, a second Enter starts the game.
                h.Keys(Keys.Enter, Keys.Enter, Keys.Enter, Keys.Enter);
                Assert.Equal(new[] { "StatusScreen" }, h.Active);
                StatusScreen status = (StatusScreen)h.Screens.GetScreen("StatusScreen");
                Assert.Equal(1, status.PlayerCount);
                // The dialog opens on the last choice (Hard); difficulty levels count from 1.
                Assert.Equal(2, status.Difficulty);
                // Starting the game also clears the joined list.
                Assert.Empty((System.Collections.IList)GameHarness.Field(setup, "joinedPlayers"));
            }
        }

        [Theory]
        [InlineData("quataza", "QuatazaDebugFraHelvede")]
        [InlineData("gartero", "GarteroDebug")]
        [InlineData("sandbox", "DebuggingScreen")]
        public void EachDebugStartShowsItsScreen(string argument, string screen)
        {
            // Any argument makes args.Length greater than zero, which is passed as Game1's first
            // constructor argument. The argument then picks the only active screen.
            using (GameHarness h = new GameHarness(argument))
            {
                Assert.Equal(new[] { screen }, h.Active);
                // Runs a whole game frame, not only the screen controller, through the debug
                // screen.
                h.Game.RunOneFrame();
            }
        }
    }
}
