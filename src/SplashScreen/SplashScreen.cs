using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.SplashScreen
{
    /// <summary>
    /// The first screen: the phone waits in the intro's colour while the desktop shows the
    /// splash. A click anywhere, Space or Enter hands over to the intro, or to the conversation
    /// when there is a save.
    /// </summary>
    class SplashScreen : Screen
    {
        private static readonly Rectangle anywhere = new Rectangle(int.MinValue / 2, int.MinValue / 2, int.MaxValue, int.MaxValue);

        private TheGame game;
        private bool done;

        public SplashScreen(TheGame game)
        {
            this.game = game;
        }

        public override void LoadContent()
        {
            (game as Desktop.TheGame)?.DesktopSplash();
        }

        public override void UnloadContent()
        {
        }

        public override void Update(GameTime gameTime)
        {
        }

        public override void HandleInputs(GameTime gameTime, TouchManager touchManager)
        {
            bool key = (touchManager as Desktop.TouchManagerWithMouse)?.ValidationKeyPress() ?? false;
            if (done || !(key || touchManager.IsTapped(anywhere)))
                return;
            done = true;
            game.PlayValidationSound();
            (game as Desktop.TheGame)?.NoDesktopSplash();
            Screen next = game.IntroOrConversationScreen();
            Manager.AddScreen(next, true, false);
            (next as ConversationScreen.ConversationScreen)?.Start();
            Manager.RemoveScreen(this);
        }

        public override void Draw(GameTime gameTime)
        {
            Manager.SpriteBatch.Draw(Configuration.PlainColor, Manager.Viewport, IntroScreen.IntroScreen.Gradient[0]);
        }
    }

    /// <summary>
    /// Shown at the foot of the title once the conversation is ready: a pulsing arrow that says
    /// a press goes on.
    /// </summary>
    class SkipButton : GameElement
    {
        private PictureGameElement arrow;
        private double time;

        public SkipButton(Game game) : base(game)
        {
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            Rectangle viewport = (Game as TheGame).Viewport;
            arrow = new PictureGameElement(Game, "pictos/conv_send", new Point(viewport.Center.X, viewport.Bottom - Configuration.ToRatio(120)), new Point(Configuration.ToRatio(110)), new Vector2(0.5f, 1));
            arrow.Initialize();
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            time += gameTime.ElapsedGameTime.TotalMilliseconds;
            arrow.Alpha = 0.6f + 0.4f * (float)Math.Cos(time / 1200 * MathHelper.TwoPi);
            arrow.Draw(gameTime, spriteBatch);
        }

        public void _Dispose()
        {
            arrow.Dispose();
            Dispose();
        }
    }
}
