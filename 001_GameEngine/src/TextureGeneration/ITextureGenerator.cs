/*
 * Internal contract pairing a Generate step with a GetTexture accessor for textures.
 */
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.TextureGeneration
{
    internal interface ITextureGenerator
    {
        Texture2D GetTexture();
        void Generate();
    }
}
