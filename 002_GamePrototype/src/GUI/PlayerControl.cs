/*
 * Holds the key bindings for two players as a 2 by 8 grid, with one row per player and one column
 * per action. The action names are kept alongside in the same column order. Controls starts out
 * null, so SetStandard must run before IsTheSame; IsTheSame then compares a candidate grid against
 * it cell by cell.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace GamePrototype.GUI
{
    [Serializable]
    public class PlayerControl
    {
        public const int NUMBER_OF_PLAYERS = 2;
        public const int NUMBER_OF_KEYS_PER_PLAYER = 8;
        public Keys[,] Controls { get; set; }

        /// <summary>
        /// Label for each action column: Documentation[k] names what Controls[p, k] does for player
        /// p.
        /// </summary>
        public readonly string[] Documentation = new string[]{
        "Move Forward", "Turn Right", "Move Backward", "Turn Left", "Fire", "Reload", "Next Weapon", "Pick Up Weapon" };

        public void SetStandard()
        {
            // Assigns a new array rather than editing the old one, so any reference to the
            // previous grid keeps its old bindings.
            Controls = new Keys[NUMBER_OF_PLAYERS, NUMBER_OF_KEYS_PER_PLAYER];
            Controls[0, 0] = Keys.Up;
            Controls[0, 1] = Keys.Right;
            Controls[0, 2] = Keys.Down;
            Controls[0, 3] = Keys.Left;
            Controls[0, 4] = Keys.LeftControl;
            Controls[0, 5] = Keys.R;
            Controls[0, 6] = Keys.LeftShift;
            Controls[0, 7] = Keys.Space;

            Controls[1, 0] = Keys.NumPad8;
            Controls[1, 1] = Keys.NumPad6;
            Controls[1, 2] = Keys.NumPad5;
            Controls[1, 3] = Keys.NumPad4;
            Controls[1, 4] = Keys.W;
            Controls[1, 5] = Keys.A;
            Controls[1, 6] = Keys.S;
            Controls[1, 7] = Keys.D;
        }

        /// <summary>
        /// Loops over the dimensions of Controls, so otherControl must be at least that large.
        /// Returns false at the first differing key and true only when every cell matches.
        /// </summary>
        public bool IsTheSame(Keys[,] otherControl)
        {
            for (int i = 0; i < Controls.GetLength(0); i++)
            {
                for (int j = 0; j < Controls.GetLength(1); j++)
                {
                    if (Controls[i, j] != otherControl[i, j])
                        return false;
                }
            }
            return true;
        }
    }

}
