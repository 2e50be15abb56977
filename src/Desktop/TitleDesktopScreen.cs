/*
 * Shows the title screen: a background picture that slowly zooms, a title picked by language, and
 * a start button, all faded together through one shared alpha. LoadContent builds the elements and
 * starts a zoom animation and a fade-in animation. Each Update copies the alpha onto the elements
 * and moves four corner masks onto the button's corners. The SpriteBatch overload of Draw renders
 * the picture and the title in the caller's batch, then restarts the batch twice, once for the
 * masks and once for the button. It finishes with a plain Begin so the caller can keep using the
 * batch. FadeAndRemove fades out and then asks TheGame to remove the desktop screen.
 */
using EMMA.OptionsScreen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace EMMA.Desktop
{
    class TitleDesktopScreen : Screen, DesktopScreen
    {
        SelfiePictureGameElement bg;
        PictureGameElement title;
        Button continueButton;
        /// <summary>
        /// Four rectangles, one per button corner, each sized like the scaled mask texture; Update
        /// repositions them.
        /// </summary>
        Rectangle[] maskDestinations;
        /// <summary>
        /// Shared opacity written by the fade animations and copied onto every element in Update.
        /// </summary>
        float alpha;

        public override void Initialize(EMMA.ScreenManager screenManager)
        {
            base.Initialize(screenManager);

            // LoadContent must run here, because Update and Draw use bg, title and the button
            // without null checks.
            LoadContent();

            // Set after LoadContent, so the elements stay transparent until the fade-in animation
            // first writes a value.
            alpha = 0;
        }

        public override void LoadContent()
        {
            bg = new SelfiePictureGameElement(Manager.Game, "selfies/lesbos", Manager.Game.GraphicsDevice.Viewport.Bounds.Center, Manager.Game.GraphicsDevice.Viewport.Bounds.Size, new Vector2(0.5f));
            bg.Initialize();

            // Title texture is picked per language; the -1 height keeps the picture's aspect
            // ratio.
            title = new PictureGameElement(Manager.Game, string.Format("desktop/txt-{0}", Configuration.CurrentLanguage.ToUpper()), bg.Bounds.Center - new Point(0, bg.Bounds.Height / 4), new Point((int)(bg.Bounds.Width / 1.5f), -1), new Vector2(0.5f));
            title.Initialize();

            int w = Configuration.ToRatio(512);
            continueButton = new Button(Manager.Game, Constants.Get("start"), null, Color.White, Configuration.MainColor,
                bg.Bounds.Center - new Point(w / 2, 0), w);
            continueButton.Initialize();

            // All four corners use the same mask texture; Draw flips it per corner with
            // MaskEffects.
            maskDestinations = new Rectangle[] {
                new Rectangle(Point.Zero, Configuration.ToRatio(Configuration.MessageMasks[1].Bounds.Size)),
                new Rectangle(Point.Zero, Configuration.ToRatio(Configuration.MessageMasks[1].Bounds.Size)),
                new Rectangle(Point.Zero, Configuration.ToRatio(Configuration.MessageMasks[1].Bounds.Size)),
                new Rectangle(Point.Zero, Configuration.ToRatio(Configuration.MessageMasks[1].Bounds.Size))
            };

            new Animation(Manager.Game, (value, isDone) =>
            {
                if (bg != null) {
                    // Scales the full viewport size by the animated factor; on a 1280x720 viewport
                    // the end value 1.1 gives 1408x792.
                    bg.Resize((Manager.Game.GraphicsDevice.Viewport.Bounds.Size.ToVector2() * new Vector2(value)).ToPoint());
                }
            }, new LinearInterpolator(1, 1.1f, 7500));
            new Animation(Manager.Game, (value, isDone) =>
            {
                alpha = value;
            }, new LinearInterpolator(0, 1, 1000));
        }

        public void FadeAndRemove()
        {
            // Starts from the current alpha, so a fade-out begun during the fade-in continues from
            // wherever it had reached.
            new Animation(Manager.Game, (value, isDone) =>
            {
                alpha = value;

                // The screen is removed only once the fade has reached zero.
                if (isDone)
                {
                    (Manager.Game as TheGame).RemoveDesktopScreen();
                }
            }, new LinearInterpolator(alpha, 0, 1000));
        }

        public override void UnloadContent()
        {
        }

        public override void HandleInputs(GameTime gameTime, TouchManager touchManager)
        {
        }

        public override void Update(GameTime gameTime)
        {
            bg.Alpha = alpha;
            title.Alpha = alpha;
            continueButton.Update(gameTime);
            continueButton.Alpha = alpha;

            // With the button at (100,200), sized 512x80, and 32x32 masks, the corners land at
            // (100,200), (580,200), (580,248) and (100,248).
            maskDestinations[0].Location = continueButton.Location;
            maskDestinations[1].Location = continueButton.Location + new Point(continueButton.Bounds.Width - maskDestinations[1].Width, 0);
            maskDestinations[2].Location = continueButton.Location + continueButton.Bounds.Size - maskDestinations[2].Size;
            maskDestinations[3].Location = continueButton.Location + new Point(0, continueButton.Bounds.Height - maskDestinations[3].Height);
        }

        /// <summary>
        /// Left empty; the screen draws through the SpriteBatch overload below.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            bg.Draw(gameTime, spriteBatch);
            title.Draw(gameTime, spriteBatch);

            TheGame game;
            // If the game is not TheGame, only the background and the title are drawn, and the
            // batch is left open.
            if ((game = Manager.Game as TheGame) != null)
            {
                // The masks and the button each need their own batch, restarted through
                // TheGame.BeginSpriteBatch with true and then false.
                spriteBatch.End();
                game.BeginSpriteBatch(spriteBatch, true);

                for (short i = 0; i < 4; ++i)
                {
                    spriteBatch.Draw(Configuration.MessageMasks[1], maskDestinations[i], Configuration.MessageMasks[1].Bounds, Color.White, 0, Vector2.Zero, Configuration.MaskEffects[i], 0);
                }

                spriteBatch.End();
                game.BeginSpriteBatch(spriteBatch, false); 
                continueButton.Draw(gameTime, spriteBatch);
                spriteBatch.End();
                // Reopens a plain batch so the caller can continue drawing and end it as usual.
                spriteBatch.Begin();
            }
        }
    }
}
