/*
 * Implements the sliding panel of reply choices above the footer. The base class animates the
 * panel between an open and a closed y position and cancels any running slide first. The middle
 * class moves the closed position up by one footer height, fades alpha along with the slide, and
 * returns the index of a tapped child. The two concrete panels stack text bubbles vertically or
 * centre emojis in rows, grow in height as choices are added, and reset that layout when emptied.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.ConversationScreen
{
    /* this : Footer:
     * (...)
     *
     * Footer
     * > FooterBaseChoices
     * > > FooterChoices (-FooterBase.height)
     * > > > FooterTextChoices (est 2018-01-17 && était FooterMessageChoices)
     */

    abstract class FooterBaseChoices : GameElementContainer
    {
        public bool IsOpen
        {
            get
            {
                // The panel counts as open as soon as any part of it is above its closed
                // position's reference edge.
                return this.VisibleHeight > 0;
            }
        }

        public bool IsFullyOpen
        {
            get { return this.IsOpen && this.bounds.Location.Y == this.OpenYPos; }
        }

        public virtual int VisibleHeight
        {
            get
            {
                return (this.Game as TheGame).Viewport.Height - this.Top;
            }
        }

        public virtual bool HasChoices
        {
            get
            {
                return this.children.Count > 0;
            }
        }

        protected virtual int OpenYPos
        {
            get
            {
                // When open, the panel's bottom sits one footer height plus one margin above the
                // viewport bottom.
                return (this.Game as TheGame).Viewport.Height - this.Bounds.Height - Footer.Height - Footer.Margin.Y;
            }
        }

        protected virtual int ClosedYPos { get {
                return (this.Game as TheGame).Viewport.Height;
            } }

        public float AnimationTime
        {
            get
            {
                // Slide duration scales with panel height, at 166 per footer height, using integer
                // division. Example: a panel two footer heights tall gets 332.
                return this.Bounds.Height * 166 / Footer.Height;
            }
        }

        public FooterBaseChoices(Game game) : base (game) { }
        public FooterBaseChoices(Game game, Rectangle bounds) : base (game, bounds) {  }

        protected override void LoadContent()
        {
            // The panel starts closed, at the viewport bottom with zero height, inset by the
            // margin on both sides.
            this.bounds = new Rectangle(Footer.Margin.X, this.ClosedYPos, (this.Game as TheGame).Viewport.Width - Footer.Margin.X * 2, 0);
            this.location = this.bounds.Location;
        }

        private void cancelAnimation()
        {
            if (this.openOrCloseAnimation != null)
            {
                this.openOrCloseAnimation.Cancel();
                this.openOrCloseAnimation = null;
            }
        }

        public virtual void Open()
        {
            this.cancelAnimation();

            // The slide starts from the current Top, so reversing mid-slide continues smoothly
            // from where the panel is.
            this.openOrCloseAnimation = new Animation(base.Game, (float value, bool isdone) =>
            {
                this.location = new Point(this.location.X, (int)value);
            },
                new LinearInterpolator(this.Top, this.OpenYPos, this.AnimationTime));
        }

        protected void Close(float delay)
        {
            this.cancelAnimation();

            // A closed panel gets no slide, but any running animation has already been cancelled.
            if (this.IsOpen)
            {
                this.openOrCloseAnimation = new Animation(base.Game, (float value, bool isdone) =>
                {
                    this.location = new Point(this.location.X, (int)value);
                },
                    new LinearInterpolator(this.Top, this.ClosedYPos, this.AnimationTime), delay);
            }
        }

        public virtual void Close()
        {
            this.Close(0f);
        }

        public virtual void EmptyAndClose()
        {
            // Children are cleared first, so the panel slides away empty.
            this.children.Clear();
            this.Close();
        }

        public abstract void AddChoice(string choiceText, int index);

        /// <summary>
        /// Handle inputs
        /// </summary>
        /// <param name="touchManager">TouchManager to control</param>
        /// <returns>The ID of the clicked choice, else null</returns>
        public abstract int? HandleInput(TouchManager touchManager);

        private Animation openOrCloseAnimation;
    }
    
    abstract class FooterChoices : FooterBaseChoices
    {
        public override int VisibleHeight
        {
            get
            {
                // The closed position here is one footer height above the viewport bottom.
                // Subtracting that height, floored at 0, makes a closed panel report 0 and so not
                // count as open.
                return System.Math.Max(base.VisibleHeight - Footer.Height, 0);
            }
        }

        protected override int ClosedYPos {
            get {
                return base.ClosedYPos - Footer.Height;
            }
        }

        public FooterChoices(Game game) : base(game)
        {
        }
        
        public override void Open()
        {
            base.Open();

            // The fade-in from 0 to 1 waits for the whole slide to finish before it starts.
            new Animation(base.Game, (float value, bool isdone) =>
            {
                this.Alpha = value;
            },
                new LinearInterpolator(0, 1, 100), this.AnimationTime);
        }

        public override void Close()
        {
            if (this.IsOpen)
            {
                base.Close();
                // Closing fades out straight away, alongside the slide.
                new Animation(base.Game, (float value, bool isdone) =>
                {
                    this.Alpha = value;
                },
                    new LinearInterpolator(1, 0, 100));
            }
        }

        public override int? HandleInput(TouchManager touchManager)
        {
            // The first tapped child wins. A text choice becomes the only highlighted one and
            // triggers a vibration, while an emoji just returns its index.
            foreach(Choice ch in this.children)
            {
                if (touchManager.IsTapped(ch.GetBounds()))
                {
                    if (ch is ChoiceMessage)
                    {
                        foreach (Choice c in this.children)
                        {
                            (c as ChoiceMessage).Unselect();
                        }
                        (ch as ChoiceMessage).Select();
                        (this.Game as TheGame).Vibrate(true);
                    }
                    return ch.GetIndex();
                }
            }

            return null;
        } 
    }

    class FooterTextChoices : FooterChoices
    {
        public FooterTextChoices(Game game) : base(game)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            // The panel gets a ratio-scaled 68 added as its minimum empty height.
            base.bounds.Size = new Point(base.bounds.Width, this.Bounds.Height /*(min)*/ + Configuration.ToRatio(68));
        }

        public override void AddChoice(string choiceText, int index)
        {
            // Each new bubble is placed at the current panel height, below the previous ones. The
            // panel then grows by the bubble's height plus a scaled gap of 46.
            Message newMessage = new ChoiceMessage(base.Game, index, choiceText, this.bounds.Width, this.bounds.Height);
            base.Add(newMessage, -1);

            base.bounds.Size = new Point(base.bounds.Width, this.bounds.Height + newMessage.Bounds.Height + Configuration.ToRatio(46));
        }

        public override void EmptyAndClose()
        {
            // The minimum height is restored before the children are cleared and the panel closes.
            this.bounds.Size = new Point(bounds.Width, Configuration.ToRatio(68));
            base.EmptyAndClose();
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Configuration.PlainColor, this.bounds, Configuration.MainColor);

            base.Draw(gameTime, spriteBatch);
        }
    }

    class FooterEmojiChoices : FooterChoices
    {
        private static Point padding = Configuration.ToRatio(new Point(80, 20));
        /// <summary>
        /// Each emoji row is one footer height tall.
        /// </summary>
        private static int lineHeight = Footer.Height;

        /// <summary>
        /// currentLine counts the rows started so far. onALine is the number of emojis per row, and
        /// stays -1 until a second row begins.
        /// </summary>
        private int currentLine;
        private int onALine;

        public FooterEmojiChoices(Game game) : base(game)
        {
            this.currentLine = 0;
            this.onALine = -1;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void AddChoice(string choiceText, int index)
        {
            int currentLineWidth = 0;
            int lastCount = 0;
            if (this.children.Count > 0)
            {
                // Until a row has filled, every existing child counts as being on the current row;
                // after that, a full last row counts onALine, not zero, so the next emoji wraps.
                lastCount = (this.onALine > 0) ? (this.children.Count - 1) % this.onALine + 1 : this.children.Count;
                // This is the width of the current row if one more emoji were added, assuming
                // every emoji is as wide as the first. Example: 3 emojis 100 wide with a padding
                // of 80 give 4*100 + 3*80 = 640.
                currentLineWidth = (lastCount +1) * this.children[0].Bounds.Width + lastCount * FooterEmojiChoices.padding.X;
            }

            // A new row starts for the first emoji, or when the row plus padding on both sides
            // would exceed the panel width. When the second row starts, the count so far fixes
            // onALine.
            if (this.children.Count <= 0 || currentLineWidth + (FooterEmojiChoices.padding.X*2) > this.bounds.Width)
            {
                this.currentLine++;

                if (this.currentLine > 1 && this.onALine <= -1)
                {
                    this.onALine = this.children.Count;
                }

                // The panel height always equals the number of rows times the row height.
                this.bounds.Size = new Point(this.bounds.Size.X, this.currentLine * FooterEmojiChoices.lineHeight);

                lastCount = 0;
                currentLineWidth = 0;
            }


            // The emojis already in the row are shifted so that the row, including the new one, is
            // centred. Example: in a 1000-wide panel with emojis 100 wide and a padding of 80, the
            // second emoji moves the first to x 360 and lands at 540.
            int nextX = this.bounds.Width / 2;
            for(int i = this.children.Count - lastCount; i < this.children.Count; i++)
            {
                this.children[i].Move(nextX - currentLineWidth / 2);
                nextX += this.children[i].Bounds.Width + FooterEmojiChoices.padding.X;
            }

            EmojiChoice emoji = new EmojiChoice(
                base.Game,
                Emoji.EmojiCode(choiceText),
                index,
                new Point(nextX - currentLineWidth / 2, (this.currentLine - 1) * FooterEmojiChoices.lineHeight + FooterEmojiChoices.padding.Y),
                FooterEmojiChoices.lineHeight - FooterEmojiChoices.padding.Y * 2);
            base.Add(emoji, -1);

            if (lastCount == 0)
            {
                // The first emoji of a row is centred on the panel by shifting it left by half its
                // width.
                emoji.MoveBy(new Point(-emoji.Bounds.Width / 2, 0));
            }
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Configuration.PlainColor, this.bounds, Configuration.MainColor);

            base.Draw(gameTime, spriteBatch);
        }

        public override void EmptyAndClose()
        {
            base.EmptyAndClose();
            // The row counters are reset so the next choices lay out from the first row.
            this.currentLine = 0;
            this.onALine = -1;
        }
    }
}
