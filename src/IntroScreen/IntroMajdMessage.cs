/*
 * Styles a sent message for the intro with white text on a transparent background. Its Appearance
 * is the game viewport width, the positive counterpart of the negated width used by the received
 * intro message.
 */
using EMMA.ConversationScreen;

using Microsoft.Xna.Framework;

using System;

namespace EMMA.IntroScreen
{
    class IntroMajdMessage : MessageSent
    {
        public override Color ForegroundColor
        {
            get { return Color.White; }
        }

        public override Color BackgroundColor
        {
            get { return Color.Transparent; }
        }

        public override Single Appearance
        {
            get
            {
                return (base.parent.Game as TheGame).Viewport.Width;
            }
        }

        public IntroMajdMessage(MajdMessage parent, Int32 containerWidth, Int32 yPos) : base(parent, containerWidth, yPos)
        {
        }
    }
}
