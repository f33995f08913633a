using Microsoft.Xna.Framework.Graphics;
using GameEngine.LevelGeneration;
using Microsoft.Xna.Framework;

namespace GameEngine.Helpers
{
    /// <summary>
    /// Class to add debug representations of level tilesets.
    /// </summary>
    public class TilesetDebug
    {
        private Effect primitivesEffect;

        private Quad marker;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="primitivesEffect">Effect used to draw the markers.</param>
        /// <param name="device">Current graphics device instance.</param>
        public TilesetDebug(Effect primitivesEffect, GraphicsDevice device)
        {
            this.primitivesEffect = primitivesEffect;

            marker = Quad.GenerateXZ(device, 1.0f, 0, Vector2.Zero, Vector2.Zero, new Vector4(1, 0, 0, 1));
        }

        /// <summary>
        /// Draws debug markers for tile exits.
        /// </summary>
        /// <param name="tileSize">Tile size in the current level.</param>
        /// <param name="exitSize">Tile exit size.</param>
        /// <param name="tt">The TileType of the specific tile we're drawing the markers for.</param>
        public void DrawMarkers(float tileSize, float exitSize, TileType tt, DrawInfo di)
        {
            Vector3 xOffset = new Vector3(tileSize / 2 + 5.0f, 0, 0);
            Vector3 zOffset = new Vector3(0, 0, tileSize / 2 + 5.0f);

            primitivesEffect.Parameters["Color"].SetValue(Vector4.One);
            DrawMarker(-xOffset, 10, exitSize, di);

            if (((int)tt & (int)TileType.WeNorth) == (int)TileType.WeNorth)
            {
                DrawMarker(-zOffset, exitSize, 10, di);
            }
            if (((int)tt & (int)TileType.WeSouth) == (int)TileType.WeSouth)
            {
                DrawMarker(xOffset, 10, exitSize, di);
            }
            if (((int)tt & (int)TileType.WeWest) == (int)TileType.WeWest)
            {
                DrawMarker(zOffset, exitSize, 10, di);
            }
        }

        private void DrawMarker(Vector3 pos, float width, float height, DrawInfo di)
        {
            primitivesEffect.Parameters["WorldViewProj"].SetValue(marker.GetXZWorld(pos, width, height) * di.Camera.View * di.Camera.Projection);
            marker.Draw(di.GraphicsDevice, primitivesEffect);
        }
    }
}
