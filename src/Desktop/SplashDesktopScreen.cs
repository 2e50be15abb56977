/*
 * Shows a layered splash over the desktop: a sky, a fortress, a title picture chosen by language,
 * a wall, and a continue button whose corners are cut by stencil masks. Initialize builds every
 * layer across the full viewport width, and Update moves the four mask rectangles onto the
 * button's corners each frame. The game calls the two-argument Draw with a batch already begun,
 * and that Draw puts the wall last so it covers the rest. AnimateAndExit slides the fortress and
 * wall upward, then fadeAndExit fades the layers and has the game drop the screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EMMA;
using EMMA.OptionsScreen;

namespace EMMA.Desktop
{
    class SplashDesktopScreen : Screen, DesktopScreen
    {
        PictureGameElement[] background;
        Rectangle viewport;

        Button button;
        Rectangle[] maskDestinations;

        public override void Initialize(EMMA.ScreenManager screenManager)
        {
            base.Initialize(screenManager);
            viewport = Manager.Game.GraphicsDevice.Viewport.Bounds;

            // All four layers share this top-center position and the anchor (0.5, 0).
            Point position = new Point(viewport.Center.X, 0);
            Vector2 anchor = new Vector2(0.5f, 0);
            background = new PictureGameElement[4];
            background[0] = new PictureGameElement(Manager.Game, "desktop/splash/01-ciel", position, new Point(viewport.Width, -1), anchor);
            background[0].Initialize();
            background[1] = new PictureGameElement(Manager.Game, "desktop/splash/02-forteresse", position, new Point(viewport.Width, -1), anchor);
            background[1].Initialize();
            background[2] = new PictureGameElement(Manager.Game, "desktop/splash/03-mur", position, new Point(viewport.Width, -1), anchor);
            background[2].Initialize();
            // Any language without a case below falls back to the TEXTE-ENG asset.
            String lang = "TEXTE-ENG";
            switch (Configuration.CurrentLanguage.ToLower())
            {
                case "fr": lang = "TEXTE-FR"; break;
                case "it": lang = "TEXTE-ITA"; break;
                case "de": lang = "TEXTE-ALL"; break;
                case "es": lang = "TEXTE-ESP"; break;
            }
            // The title sits ToRatio(128) down from the top, on the same center line as the other
            // layers.
            background[3] = new PictureGameElement(Manager.Game, String.Format("desktop/splash/{0}", lang), new Point(position.X, Configuration.ToRatio(128)), new Point(-1, -1), anchor);
            background[3].Initialize();

            int buttonSize = Configuration.ToRatio(512);
            // The button is ToRatio(512) wide and centered horizontally: its left edge is half
            // that width left of the viewport center, and its top is at the vertical center.
            button = new Button(Manager.Game, Constants.Get("continue"), null, Color.White, Configuration.MainColor, viewport.Center - new Point(buttonSize / 2, 0), buttonSize, false);
            button.Initialize();

            // Four rectangles of the same size, one per button corner, sized from the scaled
            // MessageMasks[1]; Update fills in their locations, so drawing before the first Update
            // puts all four at the origin.
            maskDestinations = new Rectangle[] 
            { 
                new Rectangle(Point.Zero, Configuration.ToRatio(Configuration.MessageMasks[1].Bounds.Size)), 
                new Rectangle(Point.Zero, Configuration.ToRatio(Configuration.MessageMasks[1].Bounds.Size)),
                new Rectangle(Point.Zero, Configuration.ToRatio(Configuration.MessageMasks[1].Bounds.Size)),
                new Rectangle(Point.Zero, Configuration.ToRatio(Configuration.MessageMasks[1].Bounds.Size))
            };
        }

        public override void LoadContent()
        {
        }

        public override void UnloadContent()
        {
        }

        public override void Update(GameTime gameTime)
        {
            for (short i = 0; i < background.Length; i++)
            {
                if (background[i] != null)
                    background[i].Update(gameTime);
            }
            button.Update(gameTime);

            // The order is top-left, top-right, bottom-right, bottom-left, which matches
            // MaskEffects[i] in Draw. For a 512x100 button at (100, 200) with 20x20 masks this
            // gives (100, 200), (592, 200), (592, 280) and (100, 280).
            maskDestinations[0].Location = button.Location;
            maskDestinations[1].Location = button.Location + new Point(button.Bounds.Width - maskDestinations[1].Width, 0);
            maskDestinations[2].Location = (button.Location + button.Bounds.Size) - maskDestinations[2].Size;
            maskDestinations[3].Location = button.Location + new Point(0, button.Bounds.Height - maskDestinations[3].Height);
        }

        public override void HandleInputs(GameTime gameTime, TouchManager touchManager)
        {
        }

        /// <summary>
        /// This override draws nothing; the screen is drawn only through the two-argument Draw,
        /// which the desktop game calls.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// The draw order sets the depth: sky, fortress and title first, then the masks and button,
        /// then the wall on top of everything.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // The batch arrives already begun by the caller and is restarted here with alpha
            // blending for the first layers.
            Manager.EndSpriteBatch(spriteBatch);
            Manager.BeginSpriteBatch(spriteBatch, BlendState.AlphaBlend, false);
            background[0].Draw(gameTime, spriteBatch);
            background[1].Draw(gameTime, spriteBatch);
            background[3].Draw(gameTime, spriteBatch);

            // The masks and button need the desktop game's stencil batch setup, so they are drawn
            // only when the host is the desktop TheGame.
            if (Manager.Game is TheGame)
            {
                spriteBatch.End();
                (Manager.Game as TheGame).BeginSpriteBatch(spriteBatch, true);
                // These passes write only the stencil, so the button drawn next is clipped at its
                // four corners.
                for (short i = 0; i < 4; i++)
                {
                    spriteBatch.Draw(Configuration.MessageMasks[1], maskDestinations[i], Configuration.MessageMasks[1].Bounds, Color.White, 0, Vector2.Zero, Configuration.MaskEffects[i], 0);
                }
                spriteBatch.End();
                (Manager.Game as TheGame).BeginSpriteBatch(spriteBatch, false);
                button.Draw(gameTime, spriteBatch);
                spriteBatch.End();
                // A plain batch is reopened so the wall is drawn after, and over, everything else.
                spriteBatch.Begin();
            }
            background[2].Draw(gameTime, spriteBatch);
        }

        public void AnimateAndExit()
        {
            // Both slides last 3000 ms and use a quartic ease-in, which starts slowly and speeds
            // up.
            float animationTime = 3000f;
            // The button vanishes at once instead of moving with the layers.
            button.Alpha = 0;
            // The fortress rises by one viewport height.
            new Animation(Manager.Game, (float value, bool isDone) =>
            {
                background[1].Move(null, (int) value);
            }, new QuarticInInterpolator(background[1].Location.Y, background[1].Location.Y - viewport.Height, animationTime));
            // The wall rises by its Bottom value, which takes it above the screen; its callback
            // also starts the fade.
            new Animation(Manager.Game, (float value, bool isDone) =>
            {
                background[2].Move(null, (int)value);
                // Fires once the wall is done or more than a screen above, and only while title
                // alpha is above 0; fadeAndExit sets it to 0 for good, so later frames do not
                // start it again.
                if ((isDone || (value < -Manager.Viewport.Height && background[2].Alpha == 1)) && background[3].Alpha > 0)
                    fadeAndExit();
            }, new QuarticInInterpolator(background[2].Location.Y, background[2].Location.Y - background[2].Bottom, animationTime));
        }

        /// <summary>
        /// Hides the title at once, then fades the sky, fortress and wall together from the wall's
        /// current alpha to 0 over 1000 ms. When the fade ends, the game removes this screen.
        /// </summary>
        void fadeAndExit()
        {
            background[0].Alpha = 0;
            background[1].Alpha = 0;
            background[3].Alpha = 0;
            new Animation(Manager.Game, (float value, bool isDone) =>
            {
                background[0].Alpha = value;
                background[1].Alpha = value;
                background[2].Alpha = value;
                // The removal casts Manager.Game to TheGame, so this path depends on the desktop
                // host.
                if (isDone)
                {
                    (Manager.Game as TheGame).RemoveDesktopScreen();
                }
            }, new LinearInterpolator(background[2].Alpha, 0, 1000));
        }
    }
}
