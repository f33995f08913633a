using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GameEngine.ScreenSystem
{
    ///<summary>
    /// Helper for reading input from keyboard and gamepad. This class tracks both
    /// the current and previous state of both input devices, and implements query
    /// properties for high level input actions such as "move up through the menu"
    /// or "pause the game"
    /// </summary>
    public static class InputState
    {
        static KeyboardState currentKeyboardState;
        static KeyboardState lastKeyboardState;

        static MouseState currentMouseState;
        static MouseState lastMouseState;

        public static Vector2 MouseMovement;
        public static float ScrollMovement;

        static GamePadState[] currentGamePadState = new GamePadState[4];
        static GamePadState[] lastGamePadState = new GamePadState[4];

        ///<summary>
        /// Constructor initializes all our fields with their current values,
        /// so that we never have to deal with any null cases
        /// </summary>
        static InputState()
        {
            // Get the current hardware state
            currentKeyboardState = Keyboard.GetState();

            currentMouseState = Mouse.GetState();
            
            currentGamePadState[0] = GamePad.GetState(PlayerIndex.One);
            currentGamePadState[1] = GamePad.GetState(PlayerIndex.Two);
            currentGamePadState[2] = GamePad.GetState(PlayerIndex.Three);
            currentGamePadState[3] = GamePad.GetState(PlayerIndex.Four);
        }

        ///<summary>
        /// Resets the state of the input to what it was the last time the
        /// Update function was called.
        /// Used when a screen needs to toggle between "no input allowed" and "input allowed"
        /// it keeps track of what the state was the previous time it needed input, so it can
        /// toggle back to that state.
        /// </summary>
        public static void Reset()
        {
            currentKeyboardState = lastKeyboardState;
            currentMouseState    = lastMouseState;
            MouseMovement        = Vector2.Zero;
            ScrollMovement       = 0.0f;
        }

        /// <summary>
        /// Reads the latest state of the keyboard and gamepad.
        /// </summary>
        public static void Update()
        {
            lastKeyboardState = currentKeyboardState;
            currentKeyboardState = Keyboard.GetState();

            lastMouseState = currentMouseState;
            currentMouseState = Mouse.GetState();

            ScrollMovement = (currentMouseState.ScrollWheelValue - lastMouseState.ScrollWheelValue);

            MouseMovement = new Vector2(currentMouseState.X - lastMouseState.X,
                                                     currentMouseState.Y - lastMouseState.Y);

            for (int i = 0; i < 4; i++)
            {
                lastGamePadState[i] = currentGamePadState[i];
            }
            currentGamePadState[0] = GamePad.GetState(PlayerIndex.One);
            currentGamePadState[1] = GamePad.GetState(PlayerIndex.Two);
            currentGamePadState[2] = GamePad.GetState(PlayerIndex.Three);
            currentGamePadState[3] = GamePad.GetState(PlayerIndex.Four);

        }
        /// <summary>
        /// Checks for a "key presseded" state for the specified key
        /// </summary>
        public static Boolean IsKeyDown(Keys key)
        {
            return currentKeyboardState.IsKeyDown(key);
        }
        /// <summary>
        /// Checks for a "key released" state for the specified key
        /// </summary>
        public static Boolean IsKeyUp(Keys key)
        {
            return currentKeyboardState.IsKeyUp(key);
        }

        /// <summary>
        /// Checks for which keys are pressed
        /// </summary>
        public static Keys[] GetPressedKeys()
        {
            return currentKeyboardState.GetPressedKeys();
        }

        /// <summary>
        /// Checks for a "key just been pressed this frame, but not on the previous frame" state for the specified key.
        /// </summary>
        public static bool KeyPressed(Keys key)
        {
            return currentKeyboardState.IsKeyDown(key) && lastKeyboardState.IsKeyUp(key);
        }

        /// <summary>
        /// Checks for a "key just been released this frame, but not on the previous frame" state for the specified key.
        /// </summary>
        public static bool KeyReleased(Keys key)
        {
            return !currentKeyboardState.IsKeyDown(key) && lastKeyboardState.IsKeyDown(key);
        }

        /// <summary>
        /// Checks for a "mouse just been pressed this frame, but not on the previous frame" state for the specified button.
        /// </summary>
        public static bool MousePressed(MouseButton button)
        {
            switch (button)
            { 
                case MouseButton.Left:
                    return currentMouseState.LeftButton == ButtonState.Pressed && lastMouseState.LeftButton == ButtonState.Released;
                case MouseButton.Right:
                    return currentMouseState.RightButton == ButtonState.Pressed && lastMouseState.RightButton == ButtonState.Released;
                case MouseButton.Middle:
                    return currentMouseState.MiddleButton == ButtonState.Pressed && lastMouseState.MiddleButton == ButtonState.Released;
            }

            return false;
        }

        /// <summary>
        /// Checks for a "mouse just been released this frame, but not on the previous frame" state for the specified key.
        /// </summary>
        public static bool MouseReleased(MouseButton button)
        {
            switch (button)
            {
                case MouseButton.Left:
                    return currentMouseState.LeftButton == ButtonState.Released && lastMouseState.LeftButton == ButtonState.Pressed;
                case MouseButton.Right:
                    return currentMouseState.RightButton == ButtonState.Released && lastMouseState.RightButton == ButtonState.Pressed;
                case MouseButton.Middle:
                    return currentMouseState.MiddleButton == ButtonState.Released && lastMouseState.MiddleButton == ButtonState.Pressed;
            }

            return false;
        }

        public static KeyboardState KeyboardState
        {
            get { return currentKeyboardState; }
        }

        public static MouseState MouseState
        {
            get { return currentMouseState; }
        }

        /// <summary>
        /// Checks for a "button just been pressed" state for the specified playerIndex and button.
        /// </summary>
        public static Boolean ButtonPressed(PlayerIndex playerIndex, Buttons button)
        {
            return currentGamePadState[(int)playerIndex].IsButtonDown(button) && lastGamePadState[(int)playerIndex].IsButtonUp(button);
        }

        /// <summary>
        /// Checks for a "gamepad has been released" state for the specified playerIndex and button.
        /// </summary>
        public static Boolean ButtonReleased(PlayerIndex playerIndex, Buttons button)
        {
            return !currentGamePadState[(int)playerIndex].IsButtonDown(button) && lastGamePadState[(int)playerIndex].IsButtonDown(button);
        }

        /// <summary>
        ///  Checks for a "button is down" state for the specified playerIndex and button.
        /// </summary>
        public static Boolean IsButtonDown(PlayerIndex playerIndex, Buttons button)
        {
            return currentGamePadState[(int)playerIndex].IsButtonDown(button);
        }

        /// <summary>
        /// Checks for a "button is up" state for the specified playerIndex and button.
        /// </summary>
        public static Boolean IsButtonUp(PlayerIndex playerIndex, Buttons button)
        {
            return currentGamePadState[(int)playerIndex].IsButtonUp(button);
        }


        /// <summary>
        /// Checks for a "button just been pressed" state on any gamepad.
        /// </summary>
        public static Boolean ButtonPressedOnAnyGamePad(Buttons button)
        {
            return (ButtonPressed(PlayerIndex.One, button) ||
                    ButtonPressed(PlayerIndex.Two, button) ||
                    ButtonPressed(PlayerIndex.Three, button) ||
                    ButtonPressed(PlayerIndex.Four, button));
        }

        /// <summary>
        /// Checks for a "button just been released" state on any gamepad.
        /// </summary>
        public static Boolean ButtonReleasedOnAnyGamePad(Buttons button)
        {
            return (ButtonReleased(PlayerIndex.One, button) ||
                    ButtonReleased(PlayerIndex.Two, button) ||
                    ButtonReleased(PlayerIndex.Three, button) ||
                    ButtonReleased(PlayerIndex.Four, button));
        }

    }//end of InputState Class
}
