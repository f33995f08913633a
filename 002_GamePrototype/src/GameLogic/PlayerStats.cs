using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameEngine.ScreenSystem;
using GamePrototype.GUI.Screens;

namespace GamePrototype.GameLogic
{
    /// <summary>
    /// Temporary name: Holds the stats for one player
    /// </summary>
    public class PlayerStats
    {
        public int ZombieKills; //zombieKillCounter
        public int SuperZombieKills;

        public int BulletsFired;
        public int BulletsHit;

        public int ZombieCannonKills;
    }


    /// <summary>
    /// Temporary name: Holds the stats for all players
    /// </summary>
    public class CommonStats
    {
        public int ZombieTotals;
        public int DamageFromZombies; // Zombiedmg done
    }

    /// <summary>
    /// A static class that holds the game statistics,
    /// and keeps track of how they should be retrieved.
    /// </summary>
    public static class GameStatistics
    {
        #region Fields
        public static CommonStats CommonStats = new CommonStats();
        public static PlayerStats[] PlayerStats;

        private static readonly int statsScreenWidth = 950;
        private static readonly int statsScreenHeight = 550;

        #endregion

        #region Methods


        // Statistics management for the StatusScreen
        // ---------------------------
        public static void Reset(int numberOfPlayers)
        {
            CommonStats = new CommonStats();

            PlayerStats = new PlayerStats[numberOfPlayers];
            for (int i = 0; i < PlayerStats.Length; i++)
            {
                PlayerStats[i] = new PlayerStats();
            }
        }

        public static void Draw(GameTime gameTime, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont, Texture2D dotTexture)
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

            // Draw statistics on screen
            Viewport viewport = graphics.Viewport;
            int xPos = (viewport.Width - statsScreenWidth) / 2;
            int yPos = (graphics.Viewport.Height - statsScreenHeight) / 2;
            int borderWidth = 2;

            // Draw background and border
            spriteBatch.Draw(dotTexture, new Rectangle(xPos - borderWidth, yPos - borderWidth, statsScreenWidth + 2 * borderWidth, statsScreenHeight + 2 * borderWidth), Color.CornflowerBlue);
            spriteBatch.Draw(dotTexture, new Rectangle(xPos, yPos, statsScreenWidth, statsScreenHeight), Color.Black);

            // Draw headline
            string psHeadline = "Level Statistics";
            float headlineScale = 1.8f;
            int yMargin = 20;
            yPos += yMargin;
            spriteBatch.DrawString(spriteFont, psHeadline, new Vector2(GUIhelper.GetHorisontalCenter(psHeadline, spriteFont, graphics, headlineScale), yPos), Color.CornflowerBlue, 0.0f, Vector2.Zero, headlineScale, SpriteEffects.None, 0);

            // Draw stats
            yPos += (int)(spriteFont.MeasureString(psHeadline).Y * headlineScale);
            int yMarginHeadline = 20;

            int yStart = DrawCommonStats(xPos, yPos + yMarginHeadline, graphics, spriteBatch, spriteFont, dotTexture);

            int yMarginCommon = 20; // Margin between commonstats and playerstats
            int yPosPlayerStats = DrawPlayerStats(xPos, yStart + yMarginCommon, graphics, spriteBatch, spriteFont, dotTexture);

            // Draw footer with "press <return> to continue"
            string psFooter = "Press Enter or Gamepad StartButton to Continue...";
            float footerScale = 1.4f;
            spriteBatch.DrawString(spriteFont, psFooter, new Vector2(GUIhelper.GetHorisontalCenter(psFooter, spriteFont, graphics, footerScale), yPosPlayerStats + 10), Color.CornflowerBlue, 0.0f, Vector2.Zero, footerScale, SpriteEffects.None, 0);

            spriteBatch.End();
        }


        private static int DrawCommonStats(int xPos, int yPos, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont, Texture2D dotTexture)
        {
            Color textColor = Color.Gray;
            Color numberColor = Color.Red;

            // Int for font size spacing
            int HEIGHT_BETWEEN = 40;

            // Achieve some horisontal centering
            int marginBetweenColumsns = 200; // scaler
            int startXcolum = xPos;
            int endXcolum = xPos + statsScreenWidth - marginBetweenColumsns + 30;

            // Create draw vectors
            Vector2 firstColumPosition = new Vector2(startXcolum, yPos);
            Vector2 secondColumPosition = new Vector2(endXcolum, yPos);
            
            // Draw The number of total zombies
            spriteBatch.DrawString(spriteFont, "Total Zombies", firstColumPosition, textColor);
            spriteBatch.DrawString(spriteFont, CommonStats.ZombieTotals.ToString(), secondColumPosition, numberColor);
            
            // Move start position down 
            firstColumPosition.Y += HEIGHT_BETWEEN;
            secondColumPosition.Y += HEIGHT_BETWEEN;

            // Draw The total damage from zombies
            spriteBatch.DrawString(spriteFont, "Total Damage From Zombies", firstColumPosition, textColor);
            spriteBatch.DrawString(spriteFont, CommonStats.DamageFromZombies.ToString(), secondColumPosition, numberColor);
            
            // Move start position down 
            firstColumPosition.Y += HEIGHT_BETWEEN;
            secondColumPosition.Y += HEIGHT_BETWEEN;

            return (int)secondColumPosition.Y;
        }

        private static int DrawPlayerStats(int xPos, int yPos, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont, Texture2D dotTexture)
        {

            // How wide are we drawing?
            int playerColumnWidth = statsScreenWidth / (PlayerStats.Length + 1); // +1 Column for the teaxteblocks to the left.
            int startX = xPos + (int)(playerColumnWidth * 0.1f);  // We dont want the Player 1 in start of the texts on the left

            // Finetuning up and down scaling
            int HEIGHT_BETWEEN = 40;

            // Player Text Colors
            Color playerTextColor = Color.Yellow;
            Color statsColor = Color.Red;

            // Draw Player Text header
            string[] playerStatsHeaderText = { "", "Zombies Killed", "Super Zombies Killed", "Zombie Cannons Killed", "Weapon Accuracy" };

            // Draw the texts to the left of the Players
            for (int j = 0; j < playerStatsHeaderText.Length; j++)
            {
                // Draw Left collom
                spriteBatch.DrawString(spriteFont, playerStatsHeaderText[j],
                    new Vector2(startX, yPos + j * HEIGHT_BETWEEN), playerTextColor);
            }

            // Move start to the first player colomn
            startX += playerColumnWidth + 15;

            // Interate the players and draw the info using the same columns as in the types to the left
            for (int i = 0; i < PlayerStats.Length; i++)
            {
                // Draw The Player headline
                int playerStatsYPos = yPos; // Get a new y pos we can reuse in the for loop

                // Draw The "Player 1" draws for each player.
                spriteBatch.DrawString(spriteFont, "Player " + (i + 1), new Vector2(startX + i * playerColumnWidth, playerStatsYPos), playerTextColor);

                // Drawing the actual stats: Iterate over each player to get that players stats

                // 1) get number of zombie kills
                playerStatsYPos += HEIGHT_BETWEEN;
                spriteBatch.DrawString(spriteFont, (PlayerStats[i].ZombieKills.ToString()),
                    new Vector2(startX + i * playerColumnWidth, playerStatsYPos), statsColor);

                // 2) get number of super zombie kills
                playerStatsYPos += HEIGHT_BETWEEN;
                spriteBatch.DrawString(spriteFont, (PlayerStats[i].SuperZombieKills.ToString()),
                    new Vector2(startX + i * playerColumnWidth, playerStatsYPos), statsColor);

                // 3) get number of zombie cannon kills

                playerStatsYPos += HEIGHT_BETWEEN;
                spriteBatch.DrawString(spriteFont, (PlayerStats[i].ZombieCannonKills.ToString()),
                    new Vector2(startX + i * playerColumnWidth, playerStatsYPos), statsColor);

                // 4) get accuracy
                playerStatsYPos += HEIGHT_BETWEEN;

                // If the player never shots, lets not show a NaN % accuracy.
                float accuracyPercentage = (float)PlayerStats[i].BulletsHit / (float)PlayerStats[i].BulletsFired * 100f;
                if (float.IsNaN(accuracyPercentage))
                {
                    accuracyPercentage = 0;
                }

                // Finalize by Drawing the accuracy in a 2 decimal limiter string: 
                string formattedAccuracyPercentage = accuracyPercentage.ToString("00.00");

                spriteBatch.DrawString(spriteFont, (formattedAccuracyPercentage) + "%",
                    new Vector2(startX + i * playerColumnWidth, playerStatsYPos), statsColor);
            }

            // return the Y possition to the caller
            return yPos + HEIGHT_BETWEEN * playerStatsHeaderText.Length;
        }
        #endregion
    }
}
