/*
 * Gives the left or top coordinate that centers a scaled string in the window or viewport: half
 * the area minus half the measured text. For example, width 800 with text 200 wide at scale 1
 * gives 300.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace GameEngine.ScreenSystem
{
    public static class GUIhelper
    {
        public static float GetHorisontalCenter(string text, SpriteFont spriteFont, Game game, float scale)
        {
            return game.Window.ClientBounds.Width / 2 - spriteFont.MeasureString(text).X*scale/ 2.0f;
        }

        public static float GetHorisontalCenter(string text, SpriteFont spriteFont, GraphicsDevice graphics, float scale)
        {
            return graphics.Viewport.Width / 2 - spriteFont.MeasureString(text).X*scale / 2.0f;
        }

        public static float GetVerticalCenter(string text, SpriteFont spriteFont, Game game, float scale)
        {
            return game.Window.ClientBounds.Height / 2 - spriteFont.MeasureString(text).Y * scale/ 2.0f;
        }
    }
}
