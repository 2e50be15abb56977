/*
 * Defines intro chat messages that print a sender name above their text, with a thin rule between
 * the two. IntroMessage measures the name line once, stores that height plus padding above and
 * below as Shift, and grows its bounds by it. IntroMessageType reads Shift on every Update to push
 * the text below that header. The two subclasses only fix the sender name and attach a sent or
 * received direction object.
 */
using EMMA.ConversationScreen;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;

namespace EMMA.IntroScreen
{
    class IntroMessageType : TextMessage
    {
        public IntroMessageType(IntroMessage parent, String text) : base(parent, text)
        {
            // Horizontal padding is dropped here, and the vertical part is replaced by the
            // parent's Shift on every Update.
            padding = new Point(0, padding.Y);
            this.scale = Utils.GetFontScale(Configuration.GetFontSize("message.intro"));
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            // Reading Shift each frame keeps the text below the sender name line; the cast relies
            // on the parent being an IntroMessage, which the constructor's parameter type
            // enforces.
            padding.Y = ((this.parent as IntroMessage).Shift.Y);
            base.Update(gameTime, translation);
        }
    }

    class IntroMessage : Message
    {
        private Point padding;
        private String senderName;

        public Point Shift { get; private set; }

        public IntroMessage(Game game, String text, Int32 containerWidth, String senderName = "")
            : base(game, (Int32)(containerWidth * MessageWidthRatio))
        {
            padding = Configuration.ToRatio(new Point(0, 20));
            this.senderName = senderName;
            this.messageType = new IntroMessageType(this, text);
            // Shift.Y is the name's height at the scaled font plus padding above and below, so a
            // name 30 high with padding 20 gives 70.
            this.Shift = new Point(0, (Int32)((this.Game as TheGame).MainFont.MeasureString(this.senderName).Y * Utils.GetFontScale(Configuration.ToRatio(30))) + padding.Y * 2);
            this.Resize(null, bounds.Height + Shift.Y);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.DrawString(
                (Game as TheGame).MainFont,
                senderName,
                bounds.Location.ToVector2(),
                ForegroundColor * Alpha,
                0f,
                Vector2.Zero,
                Utils.GetFontScale(Configuration.ToRatio(30)),
                SpriteEffects.None,
                0f
            );
            // The one-pixel rule sits one padding above Shift, midway in the gap; with the numbers
            // above it is 50 below the top.
            spriteBatch.Draw(Configuration.PlainColor, new Rectangle(bounds.Location + Shift - padding, new Point(bounds.Width, 1)), ForegroundColor * Alpha);
            base.Draw(gameTime, spriteBatch);
        }
    }

    class NourMessage : IntroMessage
    {
        public NourMessage(Game game, String text, Int32 yPos, Int32 containerWidth) : base(game, text, containerWidth, "Nour")
        {
            this.messageDirection = new IntroNourMessage(this, yPos);
        }
    }
    class MajdMessage : IntroMessage
    {
        public MajdMessage(Game game, String text, Int32 yPos, Int32 containerWidth) : base(game, text, containerWidth, "Majd")
        {
            this.messageDirection = new IntroMajdMessage(this, containerWidth, yPos);
        }
    }
}
