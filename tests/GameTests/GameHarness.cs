using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameEngine.ScreenSystem;
using GamePrototype;
using Microsoft.Xna.Framework;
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

        public void Dispose()
        {
            Game.Dispose();
        }
    }
}
