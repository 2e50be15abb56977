/*
 * Styles a received message for the intro with white text on a transparent background. Its
 * Appearance is the negated viewport width, mirroring the sent intro message, which returns the
 * positive width.
 */
using EMMA.ConversationScreen;

using Microsoft.Xna.Framework;

using System;

namespace EMMA.IntroScreen
{
    class IntroNourMessage : MessageReceived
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
                return -(base.parent.Game as TheGame).Viewport.Width;
            }
        }

        public IntroNourMessage(NourMessage parent, Int32 yPos) : base(parent, yPos)
        {
        }
    }
}
