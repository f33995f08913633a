using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameEngine.ScreenSystem;
using GamePrototype;
using GamePrototype.GameLogic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameTests
{
    /// <summary>
    /// Starts the game as Program.Main does (under Xvfb here) and plays keys into its screens.
    /// </summary>
    public sealed class GameHarness : IDisposable
    {
        private static readonly FieldInfo current = typeof(InputState).GetField("currentKeyboardState", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo last = typeof(InputState).GetField("lastKeyboardState", BindingFlags.NonPublic | BindingFlags.Static);

        public Game1 Game { get; private set; }
        public ScreenController Screens { get; private set; }
        /// <summary>
        /// Whether the game was asked to exit.
        /// </summary>
        public bool Exited
        {
            get { return (bool)typeof(Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game); }
        }
        private readonly GameTime time = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));

        public GameHarness(params string[] args)
        {
            Game = new Game1(args.Length > 0, args);
            Game.RunOneFrame();
            Screens = (ScreenController)typeof(Game1).GetField("screenController", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
        }

        public T Screen<T>(string id) where T : GameScreen { return (T)Screens.GetScreen(id); }

        /// <summary>
        /// The ids of the screens that are updated.
        /// </summary>
        public List<string> Active
        {
            get { return ((List<GameScreen>)typeof(ScreenController).GetField("activeScreens", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Screens)).Select(s => s.ID).ToList(); }
        }

        /// <summary>
        /// Presses the keys together for one update, then releases them for one update.
        /// </summary>
        public void Press(params Keys[] keys)
        {
            last.SetValue(null, new KeyboardState());
            current.SetValue(null, new KeyboardState(keys));
            Screens.Update(time);
            last.SetValue(null, current.GetValue(null));
            current.SetValue(null, new KeyboardState());
            Screens.Update(time);
        }

        public void Keys(params Keys[] keys)
        {
            foreach (Keys key in keys)
                Press(key);
        }

        /// <summary>
        /// Holds the keys down for the given number of frames, each updated and drawn, then releases them for one frame.
        /// </summary>
        public void Hold(int frames, params Keys[] keys)
        {
            for (int i = 0; i <= frames; i++)
                Step(true, i < frames ? keys : new Keys[0]);
        }

        /// <summary>
        /// Plays one frame with exactly these keys down, drawn or not.
        /// </summary>
        public void Step(bool draw, params Keys[] keys)
        {
            last.SetValue(null, current.GetValue(null));
            current.SetValue(null, new KeyboardState(keys));
            Screens.Update(time);
            if (draw)
                Screens.Draw(time, Game.GraphicsDevice, (SpriteBatch)Field(Game, "spriteBatch"), (SpriteFont)Field(Game, "spriteFont"));
        }

        /// <summary>
        /// Starts a new game on Normal, joins with the given keys and plays past the briefing into the level.
        /// </summary>
        public GameWrapper StartLevel(params Keys[] join)
        {
            Keys(Microsoft.Xna.Framework.Input.Keys.Enter, Microsoft.Xna.Framework.Input.Keys.Enter);
            Keys(join);
            Keys(Microsoft.Xna.Framework.Input.Keys.Enter);
            return Continue();
        }

        /// <summary>
        /// Presses Enter on the briefing and draws the loading message, which starts the level; plays its first frame.
        /// </summary>
        public GameWrapper Continue()
        {
            Keys(Microsoft.Xna.Framework.Input.Keys.Enter);
            Hold(2);
            return (GameWrapper)Field(Screens.GetScreen("InGameScreen"), "gameWrapper");
        }

        public static object Field(object o, string name)
        {
            for (Type t = o.GetType(); ; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (f != null)
                    return f.GetValue(o);
            }
        }

        public void Dispose()
        {
            // The level's render targets go on this thread, not in a finalizer; reading a pixel back waits for the
            // software rasterizer to finish, which closing the display while it draws can deadlock.
            if (Screens.Screens.ContainsKey("InGameScreen"))
                ((GameWrapper)Field(Screens.GetScreen("InGameScreen"), "gameWrapper"))?.Dispose();
            Game.GraphicsDevice.GetBackBufferData(new Rectangle(0, 0, 1, 1), new Color[1], 0, 1);
            Game.Dispose();
            // Each test starts the program anew: forget the sounds of the content just unloaded.
            AudioManager.SoundEffects.Clear();
            AudioManager.Music.Clear();
        }
    }
}
