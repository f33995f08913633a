/*
 * Shows a modal prompt that other screens reuse. The caller calls SetDialogueData with the prompt
 * text, the options and its own screen id, then activates this screen. Up and Down move a wrapping
 * selection. Enter stores "callerId|text|option" in DialogueResult and reactivates the caller by
 * id, which then reads the result and CurrentIndex on its own Update. With an empty options array,
 * the dialogue instead records the name of a single newly pressed key. Escape returns to the
 * caller without a result. Draw clears and frames only a centered rectangle sized from the text
 * and the options.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameEngine.ScreenSystem;
#endregion

namespace GamePrototype.GUI.Screens
{
    public class DialogueScreen : GameScreen
    {
        private const float horizontalPadding = 25f;
        private const float verticalPadding = 25f;
        /// <summary>
        /// Thickness of the frame bars in pixels, and also the offset of the drop shadow.
        /// </summary>
        private const int frameSize = 3;
        private const float textScale = 1.6f;
        private const float optionsScale = 1.2f;
        private const float spaceFromTextToOptions = 20f;
        private const float spaceBetweenOptions = 15f;

        private Color backGroundColor = Color.Black;
        private Color textColor = Color.Gray;
        private Color optionsColor = Color.CornflowerBlue;
        private Color optionsSelectedColor = Color.White;
        private Color frameColor = Color.Gray;

        private string text;
        private string[] options;
        private int currentIndex;
        private string currentScreenID;
        private Texture2D texture;

        /// <summary>
        /// An empty string means no answer. The constructor and SetDialogueData reset it to empty.
        /// </summary>
        public string DialogueResult { get; set; }
        /// <summary>
        /// Keeps the last highlighted index after the dialogue closes, so callers can read the
        /// choice as an index rather than as text.
        /// </summary>
        public int CurrentIndex
        {
            get { return currentIndex; }
        }

        public DialogueScreen(string id, ScreenController controller, Game game)
            : base(id, controller, game)
        {
            DialogueResult = "";
        }

        public override void LoadContent(GraphicsDeviceManager graphics)
        {
            texture = new Texture2D(graphics.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
            texture.SetData(new[] { Color.White });
        }

        public override void Initialize(GraphicsDevice graphics)
        {
        }

        public override void Update(GameTime gameTime)
        {
            // Taken before input is handled, so the click sound plays only when the selection
            // actually moved.
            int previousMenuIndex = currentIndex;

            if (InputState.KeyPressed(Keys.Escape))
            {
                // Escape leaves DialogueResult empty, so the caller sees no choice.
                controller.SetHiddenScreen("DialogueScreen");
                controller.SetActiveScreen(currentScreenID);
            }
            else if (options.Length == 0)
            {
                // Key-capture mode accepts input only when exactly one key is held and it was
                // newly pressed this frame. The key's enum name becomes the third field of the
                // result.
                Keys[] pressedKeys = InputState.GetPressedKeys();
                if (pressedKeys.Length == 1 && InputState.KeyPressed(pressedKeys[0]))
                {
                    DialogueResult = currentScreenID + "|" + text + "|" + pressedKeys[0].ToString();
                    controller.SetHiddenScreen("DialogueScreen");
                    controller.SetActiveScreen(currentScreenID);
                }
            }
            else
            {
                if (InputState.KeyPressed(Keys.Up) || InputState.ButtonPressedOnAnyGamePad(Buttons.DPadUp))
                {
                    if (currentIndex == 0)
                        currentIndex = options.Length - 1;
                    else
                        currentIndex--;
                }

                if (InputState.KeyPressed(Keys.Down) || InputState.ButtonPressedOnAnyGamePad(Buttons.DPadDown))
                {
                    // Wraps with modulo: with two options, index 1 moves to 0.
                    currentIndex = (currentIndex + 1) % options.Length;
                }

                if (InputState.KeyPressed(Keys.Enter) || InputState.ButtonPressedOnAnyGamePad(Buttons.A))
                {
                    DialogueResult = currentScreenID + "|" + text + "|" + options[currentIndex];
                    controller.SetHiddenScreen("DialogueScreen");
                    controller.SetActiveScreen(currentScreenID);
                }

            }
            if (currentIndex != previousMenuIndex)
                AudioManager.PlaySoundEffect(Game1.MENU_CLICK, Game1.MENU_CLICK_VOLUME);
        }

        public override void Draw(GameTime gameTime, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            Rectangle dialogueArea = CalculatePositionAndSize(spriteFont);
            // Clears only the dialogue rectangle, so whatever was already on screen around it
            // stays visible.
            graphics.Clear(ClearOptions.Target, backGroundColor, 0, 0, new[] { dialogueArea });

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

            #region Text
            float textPosX = dialogueArea.X + horizontalPadding;
            float textPosY = dialogueArea.Y + verticalPadding;
            spriteBatch.DrawString(spriteFont, text, new Vector2(textPosX, textPosY), textColor, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
            #endregion

            #region Options
            // Options start below the prompt's scaled height plus spaceFromTextToOptions.
            float optionPosY = textPosY + (spriteFont.MeasureString(text).Y * textScale);

            optionPosY += spaceFromTextToOptions;
            // Every row uses the first option's height, which matches the height used in
            // CalculatePositionAndSize.
            float optionHeight = options.Length > 0 ? spriteFont.MeasureString(options[0]).Y * optionsScale : 0;

            for (int i = 0; i < options.Length; i++)
            {
                Color selectionColor;
                if (i == currentIndex)
                    selectionColor = optionsSelectedColor;
                else
                    selectionColor = optionsColor;

                // Options are centered on the whole window, not on the rectangle. Because the
                // rectangle is itself centered horizontally, they still appear centered inside it.
                float optionPosX = GUIhelper.GetHorisontalCenter(options[i], spriteFont, Game, optionsScale);

                spriteBatch.DrawString(spriteFont, options[i], new Vector2(optionPosX, optionPosY), selectionColor, 0, Vector2.Zero, optionsScale, SpriteEffects.None, 0);
                optionPosY += (spaceBetweenOptions + optionHeight);
            }
            #endregion

            #region Frame

            // The bars sit just outside the cleared area. The left and right bars are height + 6
            // tall, and the top and bottom bars are width + 6 wide, so the corners are covered.
            Rectangle frameLeft = new Rectangle(dialogueArea.X - frameSize, dialogueArea.Y - frameSize, frameSize, dialogueArea.Height + (frameSize * 2));
            Rectangle frameRight = new Rectangle(dialogueArea.X + dialogueArea.Width, dialogueArea.Y - frameSize, frameSize, dialogueArea.Height + (frameSize * 2));
            Rectangle frameTop = new Rectangle(dialogueArea.X - frameSize, dialogueArea.Y - frameSize, dialogueArea.Width + (frameSize * 2), frameSize);
            Rectangle frameBottom = new Rectangle(dialogueArea.X - frameSize, dialogueArea.Y + dialogueArea.Height, dialogueArea.Width + (frameSize * 2), frameSize);

            // The right and bottom bars are copied frameSize pixels down and to the right, in the
            // same color, to form a shadow.
            Rectangle rightShadow = new Rectangle(frameRight.X + frameSize, frameRight.Y + frameSize, frameRight.Width, frameRight.Height);
            Rectangle bottomShadow = new Rectangle(frameBottom.X + frameSize, frameBottom.Y + frameSize, frameBottom.Width, frameBottom.Height);
            spriteBatch.Draw(texture, frameLeft, frameColor);
            spriteBatch.Draw(texture, frameRight, frameColor);
            spriteBatch.Draw(texture, frameBottom, frameColor);
            spriteBatch.Draw(texture, frameTop, frameColor);
            spriteBatch.Draw(texture, rightShadow, frameColor);
            spriteBatch.Draw(texture, bottomShadow, frameColor);

            #endregion
            spriteBatch.End();
        }

        /// <summary>
        /// Must be called before the dialogue is activated, because Update and Draw read text and
        /// options without checks. It resets DialogueResult so a previous answer is not read again.
        /// </summary>
        public void SetDialogueData(string text, string[] options, string currentScreenID, int startIndex)
        {
            this.text = text;
            this.options = options;
            this.currentScreenID = currentScreenID;
            this.DialogueResult = "";
            this.currentIndex = startIndex;
        }

        #region Private Methods

        private Rectangle CalculatePositionAndSize(SpriteFont spriteFont)
        {
            // Width is the scaled text width plus padding on both sides. Text measuring 100 gives
            // 100 * 1.6 + 50 = 210, which centers at x = 295 in an 800-wide window.
            float textWidth = (spriteFont.MeasureString(text).X * textScale) + (horizontalPadding * 2);
            float textPosX = (Game.Window.ClientBounds.Width - textWidth) / 2;

            // Covers n option rows and n - 1 gaps. Two options measuring 20 high give 2 * 24 + 15
            // = 63.
            float optionsHeight = options.Length != 0 ? (((options.Length - 1) * spaceBetweenOptions) + (options.Length * (spriteFont.MeasureString(options[0]).Y * optionsScale))) : 0;
            // Total height is 50 of padding, the options, the scaled text height and the 20-pixel
            // gap between text and options.
            float textHeight = (verticalPadding * 2) + optionsHeight + (spriteFont.MeasureString(text).Y * textScale) + spaceFromTextToOptions;
            float textPosY = (Game.Window.ClientBounds.Height - textHeight) / 2;
            return new Rectangle((int)textPosX, (int)textPosY, (int)textWidth, (int)textHeight);
        }

        #endregion
    }
}
