/*
 * Game that runs after an exception has been caught: it loads one font, clears the screen to
 * cornflower blue each frame and prints a heading, the exception message and its stack trace. It
 * exits when the first gamepad's Back button or the Escape key is pressed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

public class CrashDebugGame : Game
{
    private SpriteBatch spriteBatch;
    private SpriteFont font;
    private readonly Exception exception;

    public CrashDebugGame(Exception exception)
    {
        this.exception = exception;
        // Creating the manager attaches it to this game, which gives LoadContent and Draw a
        // graphics device, so the instance does not need to be kept.
        new GraphicsDeviceManager(this);
        Content.RootDirectory = "Content";
    }

    protected override void LoadContent()
    {
        font = Content.Load<SpriteFont>("HUD\\error");
        spriteBatch = new SpriteBatch(GraphicsDevice);
    }

    protected override void Update(GameTime gameTime)
    {
        if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Escape))
        {
            this.Exit();
        }
        base.Update(gameTime);
    }

    protected override void Draw(GameTime gameTime)
    {
        this.GraphicsDevice.Clear(Color.CornflowerBlue);
        this.spriteBatch.Begin();
        this.spriteBatch.DrawString(this.font, "**** CORNFLOWERBLUE SCREEN OF DEATH ****", new Vector2(10f, 10f), Color.White);
        this.spriteBatch.DrawString(this.font, String.Format("Exception: {0}", exception.Message), new Vector2(10f, 40f), Color.White);
        // The stack trace can run over many lines, so it is drawn last, below the message,
        // starting at y 70.
        this.spriteBatch.DrawString(this.font, String.Format("Stack Trace:\n{0}", exception.StackTrace), new Vector2(10f, 70f), Color.White);
        this.spriteBatch.End();
        base.Draw(gameTime);
    }
}
