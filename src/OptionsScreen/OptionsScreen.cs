/*
 * Builds the options menu as a column of wide buttons, each paired with the action it runs when
 * tapped. LoadContent creates the buttons unlabelled at the top, then UpdateLanguage labels them,
 * lets each compute its height from its wrapped label, and stacks them under the title. Most
 * actions change one Configuration value, save it through ChangeConfiguration and relabel the
 * buttons; the language and text-size actions hand over to game.ChangeLanguage and game.Reset
 * instead. HandleInputs plays the validation sound and runs at most one action per frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.OptionsScreen
{
    /// <summary>
    /// A plain rectangle of a given width with its label centred, as tall as the label needs.
    /// No caller gives it an icon.
    /// </summary>
    class Button : GameElement
    {
        private string text;
        private Color textColor, backgroundColor;
        private bool upperCase;
        private SpriteFont font;
        private float scale;
        private Point padding;

        /// <summary>
        /// The height starts at zero and is set by ChangeText at the end, once font, scale and
        /// padding are known; calling it earlier would measure with a null font.
        /// </summary>
        public Button(Game game, string text, Texture2D icon, Color textColor, Color backgroundColor, Point position, int width, bool upperCase = true)
            : base(game, new Rectangle(position, new Point(width, 0)))
        {
            this.textColor = textColor;
            this.backgroundColor = backgroundColor;
            this.upperCase = upperCase;
            font = (game as TheGame).MainFont;
            scale = Utils.GetFontScale(Configuration.GetFontSize("options.button"));
            padding = Configuration.ToRatio(new Point(20, 24));
            ChangeText(text);
        }

        public void ChangeText(string text)
        {
            this.text = upperCase ? text.ToUpper() : text;
            // The wrap width is the inner width, with padding.X taken off both sides; the line
            // count alone then sets the height.
            int lines = CenteredWrappedTextGameElement.Wrap(this.text, font, scale, bounds.Width - padding.X * 2).Count;
            // Example: 3 lines with a LineSpacing of 40 at scale 0.5 give 60 pixels of text, plus
            // padding.Y twice; the cast truncates any fraction.
            bounds.Height = (int)(lines * font.LineSpacing * scale) + padding.Y * 2;
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Configuration.PlainColor, bounds, backgroundColor * Alpha);
            float y = bounds.Top + padding.Y;
            // Wraps again with the same text, font, scale and width as ChangeText, so the lines
            // drawn fill exactly the height computed there.
            foreach (string line in CenteredWrappedTextGameElement.Wrap(text, font, scale, bounds.Width - padding.X * 2))
            {
                float x = bounds.Center.X - font.MeasureString(line).X * scale / 2;
                spriteBatch.DrawString(font, line, new Vector2(x, y), textColor * Alpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                y += font.LineSpacing * scale;
            }
        }
    }

    /// <summary>
    /// The settings, one button each, stored as they change: language, reading speed, text
    /// size, sound, music; then restarting the story, the achievements and the way back.
    /// </summary>
    class OptionsScreen : Screen
    {
        /// <summary>
        /// The order of this array is the cycle order used by nextSpeed.
        /// </summary>
        private static readonly Configuration.SpeedType[] speeds = { Configuration.SpeedType.Slow, Configuration.SpeedType.Normal, Configuration.SpeedType.Quick };

        /// <summary>
        /// The list order is the display order from top to bottom and must match the label order in
        /// UpdateLanguage.
        /// </summary>
        private List<KeyValuePair<Button, Action>> buttons;
        private TextGameElement title;

        private TheGame game { get { return Manager.Game as TheGame; } }

        public override void LoadContent()
        {
            // Anchored at (0.5, 0): centred on the viewport's middle with its top at ToRatio(60).
            title = new TextGameElement(game, "", new Point(Manager.Viewport.Center.X, Configuration.ToRatio(60)), Color.White, new Vector2(0.5f, 0), Configuration.GetFontSize("options.title"));
            title.Initialize();
            buttons = new List<KeyValuePair<Button, Action>>();
            int width = Manager.Viewport.Width - Configuration.ToRatio(120);
            foreach (Action action in new Action[] { nextLanguage, nextSpeed, nextFontSize, switchSound, switchMusic, restart, achievements, back })
            {
                // Created empty at y 0 with upper-casing off; text, height and position all come
                // from UpdateLanguage.
                Button button = new Button(game, "", null, Color.White, Configuration.FooterGrey, new Point(Configuration.ToRatio(60), 0), width, false);
                button.Initialize();
                buttons.Add(new KeyValuePair<Button, Action>(button, action));
            }
            UpdateLanguage();
        }

        /// <summary>
        /// Labels every button in the current language and stacks them under the title.
        /// </summary>
        public override void UpdateLanguage()
        {
            title.ChangeText(Constants.Get("options-title"));
            // Label i goes to button i, so this order must follow the action order in LoadContent.
            // Speed and text-size keys are built from the lower-cased enum name, e.g.
            // options-speed-quick.
            string[] labels = {
                Constants.Get("options-language"),
                $"{Constants.Get("options-speed")} : {Constants.Get($"options-speed-{Configuration.Speed.ToString().ToLower()}")}",
                $"{Constants.Get("options-font-size")} : {Constants.Get($"options-font-{Configuration.FontSize.ToString().ToLower()}")}",
                Constants.GetOnOff("options-sound", Configuration.Sound, " : "),
                Constants.GetOnOff("options-music", Configuration.Music, " : "),
                Constants.Get("options-restart"),
                Constants.Get("options-achievements"),
                Constants.Get("options-back")
            };
            int y = title.Bounds.Bottom + Configuration.ToRatio(40);
            for (int i = 0; i < buttons.Count; i++)
            {
                Button button = buttons[i].Key;
                // Relabelling changes the button's height, so each button is relabelled before its
                // bottom is used to place the next.
                button.ChangeText(labels[i]);
                button.Move(y: y);
                button.Update(new GameTime());
                y += button.Bounds.Height + Configuration.ToRatio(24);
            }
        }

        private void nextLanguage()
        {
            // IndexOf gives -1 when the current language is not listed, which wraps to the first
            // one; from the last index the modulo also wraps to 0.
            int index = Array.IndexOf(Configuration.Languages, Configuration.CurrentLanguage);
            game.ChangeLanguage(Configuration.Languages[(index + 1) % Configuration.Languages.Length]);
        }

        private void nextSpeed()
        {
            // Slow goes to Normal, Normal to Quick, Quick back to Slow; a speed not in the array
            // gives -1 and becomes Slow. The enum's integer value is saved.
            Configuration.Speed = speeds[(Array.IndexOf(speeds, Configuration.Speed) + 1) % speeds.Length];
            game.ChangeConfiguration("current-speed", ((int)Configuration.Speed).ToString());
            UpdateLanguage();
        }

        /// <summary>
        /// The fonts are built at one size per text size, so the game loads them again and
        /// rebuilds the chat.
        /// </summary>
        private void nextFontSize()
        {
            // Anything other than Small becomes Small, so only Small and Large are ever reached.
            Configuration.FontSize = Configuration.FontSize == Configuration.FontSizes.Small ? Configuration.FontSizes.Large : Configuration.FontSizes.Small;
            game.ChangeConfiguration("current-font-size", ((int)Configuration.FontSize).ToString());
            game.Reset();
        }

        private void switchSound()
        {
            Configuration.Sound = !Configuration.Sound;
            game.ChangeConfiguration("sound-on-off", Configuration.Sound.ToString());
            UpdateLanguage();
        }

        private void switchMusic()
        {
            Configuration.Music = !Configuration.Music;
            game.ChangeConfiguration("music-on-off", Configuration.Music.ToString());
            // Turning music on restarts the music manager's current track; turning it off stops it
            // at once.
            if (Configuration.Music)
                game.UpdateMusic(game.MusicManager.Current);
            else
                game.MusicManager.HardStop();
            UpdateLanguage();
        }

        private void restart()
        {
            game.RestartStory();
        }

        private void achievements()
        {
            // With no achievement manager the tap only plays the validation sound from
            // HandleInputs.
            TheGame.AchievementManager?.ShowAchievements(game);
        }

        private void back()
        {
            // RemoveScreen also unloads this screen and gives focus to the screen underneath.
            Manager.RemoveScreen(this);
        }

        public override void UnloadContent()
        {
        }

        public override void HandleInputs(GameTime gameTime, TouchManager touchManager)
        {
            foreach (KeyValuePair<Button, Action> button in buttons)
            {
                // The loop ends after the first tapped button, since its action may move the
                // buttons, reset the game or remove this screen.
                if (touchManager.IsTapped(button.Key))
                {
                    game.PlayValidationSound();
                    button.Value();
                    return;
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
        }

        public override void Draw(GameTime gameTime)
        {
            // The full-viewport fill hides the screens drawn below before the title and buttons go
            // on top.
            Manager.SpriteBatch.Draw(Configuration.PlainColor, Manager.Viewport, Configuration.MainColor);
            title.Draw(gameTime, Manager.SpriteBatch);
            foreach (KeyValuePair<Button, Action> button in buttons)
                button.Key.Draw(gameTime, Manager.SpriteBatch);
        }
    }
}
