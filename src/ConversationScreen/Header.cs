/*
 * Draws and runs the chat's top bar. LoadContent builds the two buttons right-aligned along the
 * bar. Update then refreshes the status text on every frame from the story's state, and it pulses
 * the map button while the glow flag is set. MakeMapButtonGlow sets that flag, and a tap on the
 * map button clears it. A tap on either button plays the validation sound and pushes its screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.ConversationScreen
{
    /// <summary>
    /// The bar at the top of the chat: Nour's name and status, the map button (which glows when
    /// the story has reached a new place, until the map is opened) and the options button.
    /// </summary>
    class Header : GameElement
    {
        private ConversationScreen screen;
        private PictureGameElement mapButton, optionsButton;
        private SpriteFont font;
        private string status;
        private bool glowing;
        private double glowTime;

        public Header(Game game, ConversationScreen screen) : base(game, new Rectangle(0, 0, (game as TheGame).Viewport.Width, Configuration.ToRatio(170)))
        {
            this.screen = screen;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            font = (Game as TheGame).MainFont;
            int size = Configuration.ToRatio(110);
            // Leaves an equal gap above and below each button. At a ratio of 1, size is 110 and
            // margin is 30. Options then spans Right-140 to Right-30 and map spans Right-280 to
            // Right-170, which leaves the same 30 between them.
            int margin = (bounds.Height - size) / 2;
            optionsButton = new PictureGameElement(Game, "pictos/conv_options", new Point(bounds.Right - margin, bounds.Center.Y), new Point(size), new Vector2(1, 0.5f));
            optionsButton.Initialize();
            mapButton = new PictureGameElement(Game, "pictos/conv_map", new Point(bounds.Right - margin * 2 - size, bounds.Center.Y), new Point(size), new Vector2(1, 0.5f));
            mapButton.Initialize();
            UpdateLanguage();
        }

        /// <summary>
        /// Nour's status in the current language.
        /// </summary>
        public void UpdateLanguage()
        {
            Database.NOUR_STATE state = screen.Story?.NourState ?? Database.NOUR_STATE.NOT_SET;
            // A missing story or NOT_SET reads the "status-online" key; any other state uses its
            // lower-cased name in the key.
            status = Constants.Get($"status-{(state == Database.NOUR_STATE.NOT_SET ? "online" : state.ToString().ToLower())}");
        }

        public void MakeMapButtonGlow()
        {
            glowing = true;
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            base.Update(gameTime, translation);
            // Refreshed each frame, so a change of language or of Nour's state shows without an
            // outside call.
            UpdateLanguage();
            // The clock runs even when not glowing, so a new glow starts at whatever phase the
            // clock has reached.
            glowTime += gameTime.ElapsedGameTime.TotalMilliseconds;
            // The glow pulses the button's alpha once a second.
            mapButton.Alpha = glowing ? 0.55f + 0.45f * (float)Math.Cos(glowTime / 1000 * MathHelper.TwoPi) : 1f;
            mapButton.Update(gameTime, translation);
            optionsButton.Update(gameTime, translation);
        }

        public override void HandleInput(TouchManager touchManager)
        {
            // The buttons are checked in order, so one tap opens at most one screen.
            if (touchManager.IsTapped(mapButton))
            {
                glowing = false;
                // Opening the map ends the glow.
                open(new MapScreen.MapScreen());
            }
            else if (touchManager.IsTapped(optionsButton))
            {
                open(new OptionsScreen.OptionsScreen());
            }
        }

        private void open(Screen screen)
        {
            (Game as TheGame).PlayValidationSound();
            (Game as TheGame).ScreenManager.AddScreen(screen, true, true);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Configuration.PlainColor, bounds, Configuration.MainColor);
            int x = bounds.Left + Configuration.ToRatio(40);
            float nameScale = Utils.GetFontScale(Configuration.GetFontSize("header.name"));
            float statusScale = Utils.GetFontScale(Configuration.GetFontSize("header.status"));
            float nameHeight = font.LineSpacing * nameScale, statusHeight = font.LineSpacing * statusScale;
            // Name and status are stacked as one block centred on the bar's middle.
            float top = bounds.Center.Y - (nameHeight + statusHeight) / 2;
            spriteBatch.DrawString(font, "Nour", new Vector2(x, top), Color.White, 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, status, new Vector2(x, top + nameHeight), Configuration.LightGrey, 0f, Vector2.Zero, statusScale, SpriteEffects.None, 0f);
            mapButton.Draw(gameTime, spriteBatch);
            optionsButton.Draw(gameTime, spriteBatch);
        }
    }
}
