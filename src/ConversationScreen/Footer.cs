/*
 * Lays out the chat's bottom bar and the reply box above it. Footer holds two choice panels and
 * points `active` at one of them each time choices are added: the emoji panel when every choice is
 * a lone ":N:" token, the text panel otherwise. Input, opening, height and drawing go through the
 * active panel, while updating and emptying reach both. TextMessageToSend wraps its text to the
 * bubble width and moves its top by the change in height, so its bottom stays put. Its send button
 * follows the box on each Update.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.ConversationScreen
{
    /// <summary>
    /// The bar at the bottom of the chat and the choice panel that slides up above it: the emoji
    /// panel when every choice is only an emoji, the text panel otherwise.
    /// </summary>
    class Footer : GameElement, IChoiceManager
    {
        /// <summary>
        /// Matches a choice made only of one ":N:" token with any whitespace around it, such as "
        /// :12: ".
        /// </summary>
        private static readonly Regex emojiOnly = new Regex(@"^\s*:\d+:\s*$");

        public static int Height { get { return Configuration.ToRatio(110); } }
        public static Point Margin { get { return Configuration.ToRatio(new Point(30, 24)); } }

        private FooterTextChoices textChoices;
        private FooterEmojiChoices emojiChoices;
        private FooterChoices active;

        /// <summary>
        /// Sits flush with the bottom of the viewport, across its full width.
        /// </summary>
        public Footer(Game game) : base(game, new Rectangle(0, (game as TheGame).Viewport.Height - Height, (game as TheGame).Viewport.Width, Height))
        {
            textChoices = new FooterTextChoices(game);
            emojiChoices = new FooterEmojiChoices(game);
            // The text panel stays active until the first AddChoices call picks a panel.
            active = textChoices;
        }

        public override void Initialize()
        {
            base.Initialize();
            textChoices.Initialize();
            emojiChoices.Initialize();
        }

        /// <summary>
        /// The bar's own height plus whatever part of the active panel shows above it.
        /// </summary>
        public int VisibleHeight { get { return Height + active.VisibleHeight; } }
        public bool IsOpen { get { return active.IsOpen; } }
        public bool HasChoices { get { return active.HasChoices; } }
        public int? LastClickedChoiceID { get; private set; }

        /// <summary>
        /// Hides the base HandleInput, so the chosen ID comes back only when this is called through
        /// a Footer reference. A null from the panel leaves LastClickedChoiceID as it was.
        /// </summary>
        public new int? HandleInput(TouchManager touchManager)
        {
            int? id = active.HandleInput(touchManager);
            if (id != null)
                LastClickedChoiceID = id;
            return id;
        }

        public void Open()
        {
            active.Open();
        }

        public void EmptyAndClose()
        {
            // Both panels are emptied, because the inactive one may still hold choices from an
            // earlier round.
            textChoices.EmptyAndClose();
            emojiChoices.EmptyAndClose();
            LastClickedChoiceID = null;
        }

        public void AddChoices(string[] choices)
        {
            // An empty array goes to the text panel, because the length test fails before All is
            // tried. For [":3:", " :7: "] the emoji panel is used, while [":3: ok"] falls back to
            // text. The test runs on the raw strings, before SanitizeText.
            active = choices.Length > 0 && choices.All(choice => emojiOnly.IsMatch(choice)) ? emojiChoices : textChoices;
            // Each choice's ID is its index in the array.
            for (int i = 0; i < choices.Length; i++)
                active.AddChoice(TextMessage.SanitizeText(choices[i]), i);
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            base.Update(gameTime, translation);
            textChoices.Update(gameTime);
            emojiChoices.Update(gameTime);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // The panel is drawn first so the grey bar is painted over it.
            active.Draw(gameTime, spriteBatch);
            spriteBatch.Draw(Configuration.PlainColor, bounds, Configuration.FooterGrey);
        }
    }

    /// <summary>
    /// The reply box above the footer with its send button. It shows a hint until a reply is put
    /// in; it grows upwards with its text, keeping its bottom in place.
    /// </summary>
    class TextMessageToSend : GameElement
    {
        private string text;
        private string[] lines;
        private SpriteFont font;
        private float scale;
        private Point padding;
        private PictureGameElement sendButton;

        public bool HasText { get; private set; }
        public int BaseHeight { get; private set; }

        public TextMessageToSend(Game game, int width, int y) : base(game, new Rectangle(0, y, width, 0))
        {
            font = (game as TheGame).MainFont;
            scale = Utils.GetFontScale(Configuration.GetFontSize(Constants.Fonts.Message));
            padding = Configuration.ToRatio(new Point(24, 18));
            // Reset lays out the hint and gives the box its base height. Because layout moved the
            // top up by that whole height from zero, the top is then pinned back to y.
            Reset();
            BaseHeight = bounds.Height;
            location.Y = bounds.Y = y;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            sendButton = new PictureGameElement(Game, "pictos/conv_send", Point.Zero, new Point(Configuration.ToRatio(90)), new Vector2(1, 0.5f));
            sendButton.Initialize();
        }

        /// <summary>
        /// The bubble gets the full width less three margins and the send button's width.
        /// </summary>
        private int bubbleWidth { get { return bounds.Width - DayOfMessages.MessageMargin.X * 3 - Configuration.ToRatio(90); } }

        public void Reset()
        {
            layout(Constants.Get("sender-default"));
            HasText = false;
        }

        public void ChangeText(string text)
        {
            layout(text);
            HasText = true;
        }

        private void layout(string newText)
        {
            text = newText;
            // Wrapped to the bubble's inner width, inside the padding on both sides.
            lines = CenteredWrappedTextGameElement.Wrap(newText, font, scale, bubbleWidth - padding.X * 2).ToArray();
            int height = (int)(lines.Length * font.LineSpacing * scale) + padding.Y * 2;
            // Shifts the top by the change in height so the bottom stays where it was. Growing
            // from 80 to 130 pixels moves the top up by 50, and shrinking moves it down.
            location.Y -= height - bounds.Height;
            bounds.Height = height;
        }

        /// <summary>
        /// A tap on send with a reply in. A reply that is a picture opens the camera on it
        /// instead; the camera then sends it.
        /// </summary>
        public bool IsTriggered(TouchManager touchManager)
        {
            // A hidden box, or one showing only the hint, never reports a send.
            if (!HasText || Alpha <= 0 || !touchManager.IsTapped(sendButton))
                return false;
            (Game as TheGame).PlayValidationSound();
            Match picture = Utils.PictureCmdCheck.Match(text);
            // For a picture command, group 2 goes to the camera screen and no send is reported.
            if (picture.Success)
            {
                (Game as TheGame).ScreenManager.AddScreen(new CameraScreen.CameraScreen(picture.Groups[2].Value), true, true);
                return false;
            }
            return true;
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            base.Update(gameTime, translation);
            // Placed again on every frame because the box's top moves as its text changes. The (1,
            // 0.5) anchor puts the button's right edge one margin from the box's edge, centred on
            // its height.
            sendButton.Move(new Point(bounds.Right - DayOfMessages.MessageMargin.X, bounds.Center.Y));
            // Dimmed to 40 % while only the hint shows.
            sendButton.Alpha = Alpha * (HasText ? 1f : 0.4f);
            sendButton.Update(gameTime, Point.Zero);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (Alpha <= 0)
                return;
            Point margin = DayOfMessages.MessageMargin;
            // A background strip reaching one margin above and below the box hides the messages
            // scrolled behind it.
            spriteBatch.Draw(Configuration.PlainColor, new Rectangle(0, bounds.Top - margin.Y, bounds.Width, bounds.Height + margin.Y * 2), Configuration.BackgroundColor * Alpha);
            Rectangle bubble = new Rectangle(bounds.Left + margin.X, bounds.Top, bubbleWidth, bounds.Height);
            spriteBatch.Draw(Configuration.PlainColor, bubble, Color.White * Alpha);
            // The hint is grey, and a real reply uses the main colour.
            Color color = (HasText ? Configuration.MainColor : Configuration.Grey) * Alpha;
            for (int i = 0; i < lines.Length; i++)
                spriteBatch.DrawString(font, lines[i], new Vector2(bubble.Left + padding.X, bubble.Top + padding.Y + i * font.LineSpacing * scale), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            sendButton.Draw(gameTime, spriteBatch);
        }
    }
}
