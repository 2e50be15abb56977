/*
 * Provides the selectable reply choices shown in the footer: a text bubble, a direction object
 * that holds its colours, and an emoji choice. ChoiceMessage wraps itself with a
 * ChoiceTextMessage, which resizes it to fit the text, and with a ChoiceDirection, which swaps
 * colours on Select and Unselect. ChoiceMessage and EmojiChoice both expose an index and bounds
 * through Choice, so the footer can hit-test either kind and return the tapped index.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.ConversationScreen
{
    class ChoiceTextMessage : TextMessage
    {
        public ChoiceTextMessage(Message parent, string text, SpriteFont font = null) : base(parent, text, font)
        {
            // Short text gets a bubble exactly Footer.Height tall with the text centred
            // vertically. Taller text gets a fixed ratio-scaled padding above and below. Example:
            // with a footer height of 100 and text 60 tall, the parent is resized to 100 and
            // padding.Y becomes (100 - 60) / 2 = 20.
            int requiredHeight = (int)this.measureStringHeightAtRatio(this.text);
            if(requiredHeight <= Footer.Height)
            {
                this.parent.Resize(null, Footer.Height);
                // Padding is computed from the parent's height after the resize, so the resize
                // must come first.
                this.padding.Y = (this.parent.Bounds.Height - requiredHeight) / 2;
            }
            else
            {
                this.padding.Y = Configuration.ToRatio(20);
                // The parent's height becomes the text height plus the padding on both sides.
                this.parent.Resize(null, requiredHeight + this.padding.Y * 2);
            }
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {

            // Text sits at the parent's location offset by the padding, tinted with the parent's
            // foreground colour and multiplied by its alpha.
            spriteBatch.DrawString(font, text, (this.parent.Bounds.Location + this.padding).ToVector2(), this.parent.ForegroundColor * this.parent.Alpha, 0f, Vector2.Zero, this.scale, SpriteEffects.None, 1f);
            
            foreach(Emoji e in this.emojis)
            {
                e.Draw(gameTime, spriteBatch);
            }
        }
    }

    class ChoiceDirection : MessageDirection
    {
        private Color foregroundColor;
        private Color backgroundColor;

        public override Color ForegroundColor
        {
            get
            {
                return this.foregroundColor;
            }
        }
        public override Color BackgroundColor
        {
            get
            {
                return this.backgroundColor;
            }
        }

        public override float Appearance
        {
            get
            {
                return 0;
            }
        }

        public override float AppearanceDone
        {
            get
            {
                return 0;
            }
        }
        
        /// <summary>
        /// The choice sits at x 0 and at the given y inside the footer panel, and starts in the
        /// unselected colours.
        /// </summary>
        public ChoiceDirection(Message parent, int yPos) : base(parent, new Point(0, yPos))
        {
            this.Unselect();
        }

        public void Unselect()
        {
            this.foregroundColor = Color.White;
            this.backgroundColor = Configuration.FooterGrey;
        }

        public void Select()
        {
            this.foregroundColor = Configuration.DarkGrey;
            this.backgroundColor = Color.White;
        }
    }

    class ChoiceMessage : Message, Choice
    {
        /// <summary>
        /// This is the horizontal inset on each side of a text choice; the bubble width is the
        /// container width minus twice this value.
        /// </summary>
        public static Point Margin = Configuration.ToRatio(new Point(68));

        public string Text
        {
            get
            {
                // Reads the text back from the ChoiceTextMessage that the constructor creates.
                return (this.messageType as ChoiceTextMessage).Text;
            }
        }

        public int GetIndex()
        {
            return this.index;
        }

        public Rectangle GetBounds()
        {
            return this.Bounds;
        }

        /// <summary>
        /// Example: a container 1000 wide with a margin of 68 gives a bubble 864 wide that is
        /// shifted right to start at x 68.
        /// </summary>
        public ChoiceMessage(Game game, int index, string text, int containerWidth, int yPos, SpriteFont font = null) : base(game, containerWidth - ChoiceMessage.Margin.X * 2)
        {
            this.index = index;
            // ChoiceTextMessage resizes this message in its own constructor, so it is created
            // after the base has set the width.
            this.messageType = new ChoiceTextMessage(this, text, font);
            this.messageDirection = new ChoiceDirection(this, yPos);
            this.location.X += ChoiceMessage.Margin.X;
            this.bounds = new Rectangle(new Point(ChoiceMessage.Margin.X, 0), this.bounds.Size);
        }

        public void Select()
        {
            (this.messageDirection as ChoiceDirection).Select();
        }

        public void Unselect()
        {
            (this.messageDirection as ChoiceDirection).Unselect();
        }

        private int index;
    }

    class EmojiChoice : Emoji, Choice
    {
        public int GetIndex()
        {
            return this.index;
        }

        public Rectangle GetBounds()
        {
            return this.Bounds;
        }

        /// <summary>
        /// The index is the story choice number that the footer returns when this emoji is tapped;
        /// the emoji code and layout values go to the base.
        /// </summary>
        public EmojiChoice(Game game, int emoji, int index, Point position, int height) : base(game, emoji, 0, position, height)
        {
            this.index = index;
        }

        private int index;
    }
}
