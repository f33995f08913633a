/*
 * Implements a screen where the player rebinds keyboard controls for two layouts, then saves or
 * discards the changes. Update moves a selection over a grid of bindings and two buttons below it.
 * Picking a cell or leaving with changes opens the shared DialogueScreen. The answer comes back
 * through DialogueScreen.DialogueResult as "ConfigureControlsScreen|question|answer" and is read
 * on a later Update. The bindings live in the playerControl field and are written to or read from
 * a binary data file beside the executable. A binder limits which types that file may name.
 */
using System;
using System.Reflection;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;
using GameEngine;
using GameEngine.ScreenSystem;

namespace GamePrototype.GUI.Screens
{
    public class ConfigureControlsScreen : GameScreen
    {
        // ------- FIELDS ----------
        #region Fields
        private const string dataFile = "Gameconfig.dat";
        private const string headLine = "Configure Keyboard";
        private const string saveText = "Save Changes?";

        private const float helpTextScale = 1.2f;
        private const float headLineScale = 2f;
        private const float playerTextsScale = 1.4f;

        private const float spaceBetweenHeaders = 5;
        private const float spaceBetweenDocAndControls = 60;
        private const float spaceBetweenControlsHorizontal = 90;
        private const float spaceFromPlayerTextsToOptions = 20;
        private const float spaceFromControlsToButtons = 20;
        private const float spaceBetweenButtons = 15;
        private const float buttonsScale = 1.7f;
        private const float controlsScale = 1.4f;
        private const float spaceBetweenControlsVertical = 10f;

        /// <summary>
        /// Column of the selected binding, which is the first index of Controls (the layout),
        /// clamped between 0 and the last layout.
        /// </summary>
        private int currentHorizontalIndex;
        /// <summary>
        /// Row of the selected binding, which is the second index of Controls and also indexes
        /// Documentation.
        /// </summary>
        private int currentVerticalIndex;
        /// <summary>
        /// Which area has focus: 0 is the binding grid, 1 is "Save Changes" and 2 is "Back to Main
        /// Menu"; DrawButtons highlights button i when this equals i + 1.
        /// </summary>
        private int overallIndex;

        /// <summary>
        /// A 2x2 texture that LoadContent fills with white.
        /// </summary>
        private Texture2D texture;
        /// <summary>
        /// The bindings being edited. It is null until LoadPlayerControls or GetControls runs, and
        /// Update and Draw both dereference it, so one of those must be called first.
        /// </summary>
        private PlayerControl playerControl;
        private string[] playerTexts = { "Layout 1", "Layout 2" };
        private string[] helpTexts = { "Use Arrow Keys to Navigate.", "Use Enter Key to Change a Value." };
        private string[] buttonTexts = { "Save Changes", "Back to Main Menu" };
        private string[] saveOptions = { "Yes", "No" };
        private Color headLineColor = Color.CornflowerBlue;
        private Color helpTextColor = Color.Gray;
        private Color controlsColor = Color.CornflowerBlue;
        private Color controlsSelectedColor = Color.White;
        private Color backGroundColor = Color.Black;
        private Color borderColor = Color.Gray;
        #endregion

        // ------- CONSTRUCTOR ----------
        #region Constructor
        public ConfigureControlsScreen(string id, ScreenController controller, Game game)
            : base(id, controller, game)
        { }
        #endregion

        // ------- METHODS ----------
        #region Methods

        public override void Initialize(GraphicsDevice graphics)
        { }

        public override void LoadContent(GraphicsDeviceManager graphics)
        {
            // Vector4 surface format takes one Vector4 per texel, so 2x2 needs four values.
            texture = new Texture2D(graphics.GraphicsDevice, 2, 2, false, SurfaceFormat.Vector4);
            Vector4[] vector = new Vector4[4];
            // Set the four Vector4 values
            for (int i = 0; i < vector.Length; i++)
            {
                // Vector4.One makes every texel opaque white.
                vector[i] = Vector4.One;
            }
            texture.SetData(vector);  
        }

        public override void Update(GameTime gameTime)
        {
            // The indices are snapshotted before any input is handled so the end of Update can
            // tell whether the selection moved and play the click sound.
            int previousOverallIndex = overallIndex;
            int previousCurrentHorizontalIndex = currentHorizontalIndex;
            int previousCurrentVerticalIndex = currentVerticalIndex;

            #region Check if dialogue has been answered
            // The dialogue screen is shared by several screens, so its result is only acted on
            // when its first field names this screen; the result is cleared afterwards either way.
            DialogueScreen dialogue = (DialogueScreen)controller.GetScreen("DialogueScreen");
            if (dialogue.DialogueResult != "")
            {
                string[] result = dialogue.DialogueResult.Split('|');
                if (result[0] == "ConfigureControlsScreen")
                {
                    // Key-change questions are built as "Press New Key for Player N:Doc", so a
                    // question with exactly one colon is a key change and anything else is checked
                    // against the save prompt.
                    string[] split = result[1].Split(':');
                    if (split.Length == 2)
                    {
                        // Takes the last two characters of the left part. For "...Player 1" that
                        // is " 1", which int.TryParse accepts with its leading space and yields 1;
                        // the decrement then gives layout index 0.
                        string playerString = split[0].Substring(split[0].Length - 2);
                        int playerIndex;
                        bool isThere = int.TryParse(playerString, out playerIndex);
                        playerIndex--;
                        // The action is found by matching the text after the colon against
                        // Documentation, so the row is looked up by text rather than carried as a
                        // number.
                        int buttonIndex = Array.IndexOf(playerControl.Documentation, split[1]);
                        // A bad layout number or an unknown action clears the result and abandons
                        // this Update, so no key is written and no input is handled this frame.
                        if (!isThere || buttonIndex == -1 || playerIndex < 0 || playerIndex >= playerControl.Controls.GetLength(0))
                        {
                            dialogue.DialogueResult = "";
                            return;
                        }
                        // The answer must be a Keys name; the match ignores case.
                        Keys pressedKey = (Keys)Enum.Parse(typeof(Keys), result[2], true);

                        // Check if the chosen key is already used, if so, then change this key to something randomized
                        for (int i = 0; i < playerControl.Controls.GetLength(0); i++)
                        {
                            // Before binding, the whole grid across both layouts is scanned so the
                            // pressed key ends up in only one slot.
                            for (int j = 0; j < playerControl.Controls.GetLength(1); j++)
                            {
                                bool theSame = pressedKey == playerControl.Controls[i, j];
                                if (theSame)
                                {
                                    // Random values are drawn from 0 up to the count of Keys
                                    // names, and some of those numbers have no name.
                                    int maxVal = Enum.GetValues(typeof(Keys)).Length;
                                    int checkIfNumeral;
                                    while (theSame)
                                    {
                                        Keys newKey = (Keys)Util.Random.Next(maxVal);
                                        // A candidate is kept only if its name is one character,
                                        // is not a number and is not already bound. An unnamed
                                        // enum value prints as its digits, for example "5", so the
                                        // number check rejects those.
                                        if (newKey.ToString().Length == 1
                                            && !int.TryParse(newKey.ToString(), out checkIfNumeral)
                                            && !DoesKeyExist(newKey))
                                        {
                                            // The clashing slot takes the random key. If that slot
                                            // is the one being rebound, the assignment after the
                                            // loops overwrites it anyway.
                                            playerControl.Controls[i, j] = newKey;
                                            theSame = false;
                                        }
                                    }
                                }
                            }
                        }
                        // updates key
                        playerControl.Controls[playerIndex, buttonIndex] = pressedKey;
                    }
                    else if (result[1] == saveText)
                    {
                        // "Yes" saves to disk before returning to the main menu; "No" returns
                        // without saving, and the in-memory edits stay in playerControl.
                        if (result[2] == saveOptions[0])
                        {
                            SavePlayerControls();
                            controller.SetHiddenScreen("ConfigureControlsScreen");
                            controller.SetActiveScreen("MainMenuScreen");
                        }
                        if (result[2] == saveOptions[1])
                        {
                            controller.SetHiddenScreen("ConfigureControlsScreen");
                            controller.SetActiveScreen("MainMenuScreen");
                        }
                    }
                }
                // Cleared here so the same answer is not handled again on the next Update.
                dialogue.DialogueResult = "";
            }
            #endregion

            #region Check if any Input has been given
            /*  OverallIndex
             *  0 ---- ConfigureControlsScreen
             *  1 ---- "SaveChanges" Button
             *  2 ---- "BackToMainMenu" Button
             */
            if (InputState.KeyPressed(Keys.Enter) || InputState.ButtonPressedOnAnyGamePad(Buttons.A))
            {
                // Options selected       
                if (overallIndex == 0)
                {
                    // The colon between the player number and the action name is what the
                    // dialogue-result parsing above splits on, so the two must stay in step.
                    string text = "Press New Key for Player " + (currentHorizontalIndex + 1) + ":" + playerControl.Documentation[currentVerticalIndex];
                    // This screen is made inactive rather than hidden while the dialogue is
                    // active; the dialogue gets no options, so it is expected to return the
                    // pressed key as its answer.
                    controller.SetInactiveScreen("ConfigureControlsScreen");
                    dialogue.SetDialogueData(text, new string[] { }, "ConfigureControlsScreen", 0);
                    controller.SetActiveScreen("DialogueScreen");
                }
                else if (overallIndex == 1)
                {
                    // "Save Changes" writes to disk and leaves at once, with no confirmation.
                    SavePlayerControls();
                    controller.SetHiddenScreen("ConfigureControlsScreen");
                    controller.SetActiveScreen("MainMenuScreen");
                }
                else if (overallIndex == 2)
                {
                    // Check if the loaded data is the same as the data set in the ConfigureControlsScreen object
                    PlayerControl newPlayerControl;
                    // The file is reloaded into a separate object so the field is untouched, and
                    // comparing the two shows whether there are unsaved edits.
                    LoadPlayerControls(out newPlayerControl);
                    bool theSame = newPlayerControl.IsTheSame(playerControl.Controls);
                    if (theSame)
                    {
                        controller.SetHiddenScreen("ConfigureControlsScreen");
                        controller.SetActiveScreen("MainMenuScreen");
                    }
                    else
                    {
                        controller.SetInactiveScreen("ConfigureControlsScreen");
                        // With unsaved edits, the "Save Changes?" Yes/No prompt is shown, and its
                        // answer is handled by the saveText branch above.
                        dialogue.SetDialogueData(saveText, saveOptions, "ConfigureControlsScreen", 0);
                        controller.SetActiveScreen("DialogueScreen");
                    }
                }
            }
            // Right and Left only act inside the grid and clamp at the ends instead of wrapping;
            // with two layouts, Right from column 1 stays at 1.
            if (InputState.KeyPressed(Keys.Right) || InputState.ButtonPressedOnAnyGamePad(Buttons.DPadRight))
            {
                if (overallIndex == 0)
                {
                    // Player controled selected                    
                    currentHorizontalIndex = (currentHorizontalIndex == playerControl.Controls.GetLength(0) - 1) ? playerControl.Controls.GetLength(0) - 1 : currentHorizontalIndex + 1;
                }
            }
            if (InputState.KeyPressed(Keys.Left) || InputState.ButtonPressedOnAnyGamePad(Buttons.DPadLeft))
            {
                if (overallIndex == 0)
                {
                    // Player controled selected
                    currentHorizontalIndex = (currentHorizontalIndex == 0) ? 0 : currentHorizontalIndex - 1;
                }
            }
            // Up wraps: from the top grid row focus jumps to "Back to Main Menu" (2), from 2 it
            // goes to "Save Changes" (1), and from 1 back to the last grid row.
            if (InputState.KeyPressed(Keys.Up) || InputState.ButtonPressedOnAnyGamePad(Buttons.DPadUp))
            {
                if (overallIndex == 0 && currentVerticalIndex > 0)
                {
                    // Player controled selected                    
                    currentVerticalIndex--;
                }
                else if (overallIndex == 0 && currentVerticalIndex == 0)
                {
                    // Player controled selected on first row
                    overallIndex = 2;
                }
                else if (overallIndex == 2)
                {
                    // "Back to Main Menu" button selected
                    overallIndex = 1;
                }
                else if (overallIndex == 1)
                {
                    // "Save Changes" button selected
                    overallIndex = 0;
                    // Entering the grid from below selects its last row, keeping the current
                    // column.
                    currentVerticalIndex = playerControl.Controls.GetLength(1) - 1;
                }
            }
            // Down is the mirror of Up: the last grid row goes to 1, 1 goes to 2, and 2 wraps to
            // the grid's first row.
            if (InputState.KeyPressed(Keys.Down) || InputState.ButtonPressedOnAnyGamePad(Buttons.DPadDown))
            {
                if (overallIndex == 0 && currentVerticalIndex < playerControl.Controls.GetLength(1) - 1)
                {
                    // Player controled selected                    
                    currentVerticalIndex++;
                }
                else if (overallIndex == 0 && currentVerticalIndex == playerControl.Controls.GetLength(1) - 1)
                {
                    // Player controled selected                    
                    overallIndex++;
                }
                else if (overallIndex > 0)
                {
                    if (overallIndex == 2)
                    {
                        overallIndex = 0;
                        currentVerticalIndex = 0;
                    }
                    else
                    {
                        overallIndex++;
                    }
                    // Bottom buttoms selected                    
                }
            }
            // Escape follows the same compare-then-prompt path as the "Back to Main Menu" button,
            // whatever the current focus is.
            if (InputState.KeyPressed(Keys.Escape))  // "Back to Main Menu" Button Selected
            {
                // Check if the loaded data is the same as the data set in the ConfigureControlsScreen object
                PlayerControl newPlayerControl;
                LoadPlayerControls(out newPlayerControl);
                bool theSame = newPlayerControl.IsTheSame(playerControl.Controls);
                if (theSame)
                {
                    controller.SetHiddenScreen("ConfigureControlsScreen");
                    controller.SetActiveScreen("MainMenuScreen");
                }
                else
                {
                    controller.SetInactiveScreen("ConfigureControlsScreen");
                    dialogue.SetDialogueData(saveText, saveOptions, "ConfigureControlsScreen", 0);
                    controller.SetActiveScreen("DialogueScreen");
                }
            }
            #endregion

            // A click plays only when a change of focus, row or column happened this frame, so
            // pressing Left at column 0 is silent.
            if (overallIndex != previousOverallIndex || currentHorizontalIndex != previousCurrentHorizontalIndex || currentVerticalIndex != previousCurrentVerticalIndex)
            {
                AudioManager.PlaySoundEffect(Game1.MENU_CLICK, Game1.MENU_CLICK_VOLUME);
            }
        }

        public override void Draw(GameTime gameTime, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            // Clear the graphics first and draw background
            graphics.Clear(backGroundColor);

            // Immediate sorting draws each string in call order, so later draws land on top of
            // earlier ones.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

            // Drawn top to bottom: title and help lines, then the binding grid, then the two
            // buttons.
            DrawHeader(spriteBatch, spriteFont);
            DrawPlayerControls(spriteBatch, spriteFont);
            DrawButtons(spriteBatch, spriteFont);

            spriteBatch.End();
        }

        private void DrawHeader(SpriteBatch spriteBatch, SpriteFont spriteFont)
        {

            float posx = GUIhelper.GetHorisontalCenter(headLine, spriteFont, Game, headLineScale);
            // The title sits at 15% of the vertical position GUIhelper returns, near the top of
            // the window.
            float posy = GUIhelper.GetVerticalCenter(headLine, spriteFont, Game, headLineScale) * 0.15f;
            Vector2 pos = new Vector2(posx, posy);
            spriteBatch.DrawString(spriteFont, headLine, pos, headLineColor, 0f, Vector2.Zero, headLineScale, SpriteEffects.None, 0f);


            float headLineHeight = spriteFont.MeasureString(headLine).Y * headLineScale;
            // Every help line is spaced by the height of the first one, at the help text scale.
            float helpTextHeight = spriteFont.MeasureString(helpTexts[0]).Y * helpTextScale;
            // The gap under the title uses the vertical spacing of the grid rows, not the header
            // spacing.
            posy += (headLineHeight + spaceBetweenControlsVertical);

            for (int i = 0; i < helpTexts.Length; i++)
            {
                posx = GUIhelper.GetHorisontalCenter(helpTexts[i], spriteFont, Game, helpTextScale);
                pos = new Vector2(posx, posy);
                spriteBatch.DrawString(spriteFont, helpTexts[i], pos, helpTextColor, 0f, Vector2.Zero, helpTextScale, SpriteEffects.None, 0f);
                posy += helpTextHeight + spaceBetweenHeaders;
            }
        }

        /// <summary>
        /// Lays out two side-by-side columns of width docTextMaxWidth + 60 + keyTextMaxWidth, 90
        /// apart and centred as a pair in the window. Inside each column, action names are drawn at
        /// the left and key names are lined up after the widest action name.
        /// </summary>
        private void DrawPlayerControls(SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            // Calc which title is the longest (docText) and the longest keyText
            float docTextMaxWidth = 0f;
            for (int i = 0; i < playerControl.Documentation.Length; i++)
            {
                // Widths are measured at the controls scale so they match the strings as drawn.
                float width = spriteFont.MeasureString(playerControl.Documentation[i]).X * controlsScale;
                docTextMaxWidth = (width > docTextMaxWidth) ? width : docTextMaxWidth;
            }
            float keyTextMaxWidth = 0f;
            for (int i = 0; i < playerControl.Controls.GetLength(0); i++)
            {
                for (int j = 0; j < playerControl.Controls.GetLength(1); j++)
                {
                    float width = spriteFont.MeasureString(playerControl.Controls[i, j].ToString()).X * controlsScale;
                    keyTextMaxWidth = (width > keyTextMaxWidth) ? width : keyTextMaxWidth;
                }
            }
            float playerTextWidth = docTextMaxWidth + spaceBetweenDocAndControls + keyTextMaxWidth;
            // The block is two columns plus one gap, centred. For example, with a window 800 wide
            // and columns 300 wide: (800 - (600 + 90)) / 2 = 55.
            float posx = (Game.Window.ClientBounds.Width - ((playerTextWidth * 2) + spaceBetweenControlsHorizontal)) / 2f;
            float posy = Game.Window.ClientBounds.Height * 0.25f;
            // The first layout title is centred over the first column. The second title starts one
            // column width plus the gap after it, so it is centred only when both titles measure
            // the same.
            float centeredPlayer1out = (posx + (playerTextWidth / 2f)) - (spriteFont.MeasureString(playerTexts[0]).X * playerTextsScale / 2f);
            float posx2 = centeredPlayer1out + playerTextWidth + spaceBetweenControlsHorizontal;

            spriteBatch.DrawString(spriteFont, playerTexts[0], new Vector2(centeredPlayer1out, posy), helpTextColor, 0f, Vector2.Zero, playerTextsScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(spriteFont, playerTexts[1], new Vector2(posx2, posy), helpTextColor, 0f, Vector2.Zero, playerTextsScale, SpriteEffects.None, 0f);

            posy += (spriteFont.MeasureString(playerTexts[0]).Y * playerTextsScale + spaceFromPlayerTextsToOptions);
            // The outer loop runs over actions (rows) and the inner over layouts (columns), so the
            // grid is read as Controls[column, row].
            for (int i = 0; i < playerControl.Controls.GetLength(1); i++)
            {
                float x = posx;
                for (int j = 0; j < playerControl.Controls.GetLength(0); j++)
                {
                    // A key shows the selected colour only while the grid has focus and both its
                    // row and column match the selection.
                    Color col = (i == currentVerticalIndex && i < playerControl.Controls.GetLength(1) && j == currentHorizontalIndex && overallIndex == 0) ? controlsSelectedColor : controlsColor;
                    // Each column repeats the action names, always in the grey help colour; only
                    // the key names change colour.
                    spriteBatch.DrawString(spriteFont, playerControl.Documentation[i], new Vector2(x, posy), helpTextColor, 0f, Vector2.Zero, controlsScale, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(spriteFont, playerControl.Controls[j, i].ToString(), new Vector2(x + docTextMaxWidth + spaceBetweenDocAndControls, posy), col, 0f, Vector2.Zero, controlsScale, SpriteEffects.None, 0f);
                    x += (playerTextWidth + spaceBetweenControlsHorizontal);
                }
                // Rows advance by the height of the first action name, so every row is the same
                // height.
                posy += (spriteFont.MeasureString(playerControl.Documentation[0]).Y * controlsScale + spaceBetweenControlsVertical);
            }
        }

        private void DrawButtons(SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            // The button block's top is worked out from the window height (30%) plus the
            // layout-title height and the total height of all grid rows. It is not taken from
            // where DrawPlayerControls finished.
            float posy = Game.Window.ClientBounds.Height * 0.3f + (spriteFont.MeasureString(playerTexts[0]).Y * playerTextsScale) + spaceFromPlayerTextsToOptions;
            posy += (spriteFont.MeasureString(playerControl.Documentation[0]).Y * controlsScale * playerControl.Documentation.Length) + ((playerControl.Documentation.Length - 1) * spaceBetweenControlsVertical) + spaceFromControlsToButtons;
            // Both buttons share the x that centres the first button's text, so they are
            // left-aligned to each other.
            float posx = GUIhelper.GetHorisontalCenter(buttonTexts[0], spriteFont, Game, buttonsScale);


            for (int i = 0; i < buttonTexts.Length; i++)
            {
                Color col = (overallIndex == i + 1) ? controlsSelectedColor : controlsColor;
                spriteBatch.DrawString(spriteFont, buttonTexts[i], new Vector2(posx, posy), col, 0f, Vector2.Zero, buttonsScale, SpriteEffects.None, 0f);
                posy += spriteFont.MeasureString(buttonTexts[i]).Y * buttonsScale + spaceBetweenButtons;
            }
        }
        #endregion

        #region Load and Save methods

        /// <summary>
        /// Fills the field from the data file. If the file is missing, or any exception occurs
        /// while opening or deserializing it (including a type the binder refuses), the field falls
        /// back to SetStandard defaults.
        /// </summary>
        public void LoadPlayerControls()
        {
            if (!File.Exists(GetDataFile()))
            {
                playerControl = new PlayerControl();
                playerControl.SetStandard();
                return;
            }
            FileStream stream = null;
            try
            {
                System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Binder = new PlayerControlBinder();
                stream = new FileStream(GetDataFile(), FileMode.Open);
                playerControl = (PlayerControl)formatter.Deserialize(stream);
            }
            catch (Exception)
            {
                playerControl = new PlayerControl();
                playerControl.SetStandard();
            }
            // The stream is disposed after the try/catch, so it is also closed when
            // deserialization failed after the file was opened.
            if (stream != null)
            {
                stream.Dispose();
            }
        }

        /// <summary>
        /// Same loading and fallback rules as the overload above, but the result goes into the out
        /// parameter and the playerControl field is left as it is.
        /// </summary>
        public void LoadPlayerControls(out PlayerControl control)
        {
            if (!File.Exists(GetDataFile()))
            {
                control = new PlayerControl();
                control.SetStandard();
                return;
            }
            FileStream stream = null;
            try
            {
                System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Binder = new PlayerControlBinder();
                stream = new FileStream(GetDataFile(), FileMode.Open);
                control = (PlayerControl)formatter.Deserialize(stream);
            }
            catch (Exception)
            {
                control = new PlayerControl();
                control.SetStandard();
            }
            if (stream != null)
            {
                stream.Dispose();
            }
        }

        /// <summary>
        /// FileMode.Create replaces any existing file. If nothing was loaded yet, a new
        /// PlayerControl is written without SetStandard being called on it.
        /// </summary>
        public void SavePlayerControls()
        {
            if (playerControl == null)
            {
                playerControl = new PlayerControl();
            }
            // No binder is set here, because the binder is only consulted when reading.
            System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            FileStream stream = new FileStream(GetDataFile(), FileMode.Create);
            formatter.Serialize(stream, playerControl);
            stream.Dispose();
        }

        private string GetDataFile()
        {
            // The file sits in the folder of the running assembly, joined with two separator
            // characters before the file name.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) +
                                 Path.DirectorySeparatorChar + Path.DirectorySeparatorChar + dataFile;
        }

        /// <summary>
        /// Reloads from disk on every call, so any unsaved edits in the field are replaced by the
        /// saved or default bindings.
        /// </summary>
        public PlayerControl GetControls()
        {
            LoadPlayerControls();
            return playerControl;
        }

        #endregion

        #region Helper Functions
        /// <summary>
        /// Scans every cell of both dimensions from their lower to upper bounds and stops at the
        /// first match; it is used to keep random replacement keys unique in the grid.
        /// </summary>
        private bool DoesKeyExist(Keys key)
        {
            Keys curKey;
            Keys[,] controls = playerControl.Controls;
            int multiDimUpperBound = controls.GetUpperBound(0);
            int multiDimUpperBound2 = controls.GetUpperBound(1);

            for (int row = controls.GetLowerBound(0); row <= multiDimUpperBound; row++)
            {
                for (int col = controls.GetLowerBound(1); col <= multiDimUpperBound2; col++)
                {
                    curKey = controls[row, col];
                    if (curKey == key)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // Only lets the saved controls and their own data types be read back from the data file
        private sealed class PlayerControlBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Resolves the assembly-qualified name without throwing. For array types it checks the
            /// innermost element type, so Keys[,] is judged as Keys. The type is allowed only if
            /// that element is declared in PlayerControl's assembly or Keys' assembly, or is a
            /// primitive or string. Anything else throws SerializationException, which the load
            /// methods catch and turn into default bindings.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null)
                {
                    throw new System.Runtime.Serialization.SerializationException("Unknown type: " + typeName);
                }
                Type elementType = type;
                while (elementType.HasElementType)
                {
                    elementType = elementType.GetElementType();
                }
                if (elementType.Assembly == typeof(PlayerControl).Assembly
                    || elementType.Assembly == typeof(Keys).Assembly
                    || elementType.IsPrimitive
                    || elementType == typeof(string))
                {
                    return type;
                }
                throw new System.Runtime.Serialization.SerializationException("Type not allowed: " + typeName);
            }
        }
        #endregion
    }
}
