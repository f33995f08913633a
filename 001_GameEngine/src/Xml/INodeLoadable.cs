/*
 * Three node contracts: loading and unloading content with a content manager and graphics device,
 * per-frame updating with an active flag, and drawing, which extends updating with a visibility
 * flag.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Xml
{
    public interface INodeLoadable
    {
        void LoadContent(ContentManager content, GraphicsDevice graphicsDevice);
        void UnloadContent();
    }

    public interface INodeRenderable : INodeUpdateable
    {
        bool IsVisible { get; set; }
        void Draw(Microsoft.Xna.Framework.GameTime dt, DrawInfo drawInfo);
    }

    public interface INodeUpdateable
    {
        bool IsActive { get; set; }
        void Update(Microsoft.Xna.Framework.GameTime dt,DrawInfo di);
    }
}
