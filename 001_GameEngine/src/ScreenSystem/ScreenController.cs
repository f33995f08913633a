/*
 * Tracks screens by ID and sorts each one into one of three states. Active screens are updated and
 * drawn, inactive screens are only drawn, and hidden screens, which sit in neither list, do
 * neither. Draw paints inactive screens first and then active ones in the order they were
 * activated, so the most recently activated screen ends up on top. A screen activated since the
 * last Update is skipped in that Update, so it starts updating from the following frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;


namespace GameEngine.ScreenSystem
{
    public class ScreenController
    {
        /// <summary>
        /// The setter replaces the lookup table only; the active and inactive lists keep the
        /// screens they already hold.
        /// </summary>
        public Dictionary<string, GameScreen> Screens { get { return allScreens; } set { allScreens = value; } }

        private Dictionary<string, GameScreen> allScreens;
        private List<GameScreen> activeScreens;
        private List<GameScreen> inactiveScreens;

        /// <summary>
        /// Holds only one ID, so if two screens are activated before an Update, only the last one
        /// is skipped.
        /// </summary>
        private string justActivated = "";

        public ScreenController()
        {
            allScreens = new Dictionary<string, GameScreen>();
            activeScreens = new List<GameScreen>();
            inactiveScreens = new List<GameScreen>();
        }

        //
        // Load only the screen with the given ID
        //
        public void LoadScreen(string id, GraphicsDeviceManager graphics)
        {
            // An unknown ID throws KeyNotFoundException from GetScreen.
            GameScreen screen = GetScreen(id);
            screen.LoadContent(graphics);
        }

        //
        // Load all screens
        //
        public void LoadAllScreens(GraphicsDeviceManager graphics)
        {
            foreach (GameScreen s in allScreens.Values)
            {
                s.LoadContent(graphics);
            }
        }

        //
        // Unload only the screen with the given ID
        //
        public void UnloadScreen(string id)
        {
            GameScreen screen = GetScreen(id);
            screen.UnloadContent();
        }

        //
        // Unload all screens
        //
        public void UnloadAllScreens()
        {
            foreach (GameScreen s in allScreens.Values)
            {
                s.UnloadContent();
            }
        }

        public void Draw(GameTime gameTime, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            // First Draw the inactive sceens
            for (int i = 0; i < inactiveScreens.Count; i++)
            {
                inactiveScreens[i].Draw(gameTime, graphics, spriteBatch, spriteFont);
            }

            // Now draw the active ones
            for (int i = 0; i < activeScreens.Count; i++)
            {
                activeScreens[i].Draw(gameTime, graphics, spriteBatch, spriteFont);
            }

            // Exception if list is empty
            if (inactiveScreens.Count == 0 && activeScreens.Count == 0)
            {
                throw new Exception("Remember to set a screen as active");
            }
        }

        public void Update(GameTime gameTime)
        {
            //
            // Only update the ACTIVE screens
            // Draws active and inactive
            //
            for (int i = 0; i < activeScreens.Count; i++)
            {
                if (activeScreens[i].ID != justActivated)
                    activeScreens[i].Update(gameTime);
            }
            // Cleared after every Update, so a screen is skipped for at most one frame.
            justActivated = "";
        }

        public GameScreen GetScreen(string id)
        {
            return allScreens[id];
        }

        public void SetActiveScreen(string id)
        {
            GameScreen g = allScreens[id];
            // Removing before adding keeps each screen at most once in the list and moves a screen
            // that is already active to the end, which is the top of the draw order.
            activeScreens.Remove(g);
            activeScreens.Add(g);
            inactiveScreens.Remove(g);
            justActivated = id;
        }

        public void SetInactiveScreen(string id)
        {
            GameScreen g = allScreens[id];
            activeScreens.Remove(g);
            inactiveScreens.Remove(g);
            inactiveScreens.Add(g);
        }

        /// <summary>
        /// The screen stays in Screens and keeps its loaded content; it is only taken out of the
        /// update and draw lists.
        /// </summary>
        public void SetHiddenScreen(string id)
        {
            GameScreen g = allScreens[id];
            activeScreens.Remove(g);
            inactiveScreens.Remove(g);
        }
    }
}
