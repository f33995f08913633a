/*
 * Base class for screens that a ScreenController switches between by ID. Each screen gets its own
 * ContentManager rooted at "Content", so UnloadContent releases only the assets loaded through
 * this screen. Subclasses supply the loading, initializing, update and draw steps.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace GameEngine.ScreenSystem
{
    public abstract class GameScreen
    {
        protected ScreenController controller;
        protected Game Game { get; set; }
        protected ContentManager content;

        public string ID { get; private set; }

        public GameScreen(string id, ScreenController controller, Game game)
        {
            ID = id;
            this.controller = controller;
            Game = game;

            // Built from game.Services, so the game must already have its graphics device service
            // registered before this manager loads content.
            content = new ContentManager(game.Services);
            content.RootDirectory = "Content";
        }

        public abstract void LoadContent(GraphicsDeviceManager graphics);

        public abstract void Initialize(GraphicsDevice graphics);

        public void UnloadContent()
        {
            content.Unload();
        }

        public abstract void Update(GameTime gameTime);

        public abstract void Draw(GameTime gameTime, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont);
    }
}
