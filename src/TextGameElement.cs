/*
 * Lays out and draws text elements whose bounds come from a virtual measure: layout sizes the
 * bounds from it and places them from location, the translation last passed to Update and the
 * anchor. TextGameElement measures one unwrapped string; CenteredWrappedTextGameElement wraps to a
 * fixed width with the static Wrap, which Button also uses, and keeps the lines for Draw;
 * BackgroundTextGameElement pads the measure and fills a plate behind the text.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA
{
    /// <summary>
    /// One line of text at a pixel size, placed by an anchor like a picture.
    /// </summary>
    class TextGameElement : GameElement
    {
        protected string text;
        protected SpriteFont font;
        protected float scale;
        protected Color color;
        private Point translation;

        public Vector2 Anchor { get; private set; }

        public TextGameElement(Game game, string text, Point position, Color color, Vector2 anchor, int? fontSize = null, SpriteFont font = null) : base(game)
        {
            this.text = text;
            this.color = color;
            this.font = font ?? (game as TheGame).MainFont;
            // A fontSize given here wins over the message size from Configuration; either goes
            // through Utils.GetFontScale.
            this.scale = Utils.GetFontScale(fontSize ?? Configuration.GetFontSize(Constants.Fonts.Message));
            location = position;
            Anchor = anchor;
            // Calls the virtual measure before any subclass constructor body runs, so a subclass
            // may need to lay out again once its own fields are set.
            layout();
        }

        public void ChangeText(string text)
        {
            this.text = text;
            layout();
        }

        protected virtual Point measure()
        {
            return (font.MeasureString(text) * scale).ToPoint();
        }

        protected void layout()
        {
            bounds.Size = measure();
            bounds.Location = location + translation - (Anchor * bounds.Size.ToVector2()).ToPoint();
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            this.translation = translation;
            layout();
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.DrawString(font, text, bounds.Location.ToVector2(), color * Alpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }
    }

    /// <summary>
    /// Text wrapped to a width in pixels, each line centred in that width.
    /// </summary>
    class CenteredWrappedTextGameElement : TextGameElement
    {
        private int width;
        private List<string> lines;

        public CenteredWrappedTextGameElement(Game game, string text, Point position, int width, Color color, Vector2 anchor, SpriteFont font = null, int? fontSize = null)
            : base(game, text, position, color, anchor, fontSize, font)
        {
            this.width = width;
            // Second layout: during the base constructor width was still 0, which put every word
            // on its own line and gave zero width.
            layout();
        }

        protected override Point measure()
        {
            lines = Wrap(text, font, scale, width);
            // The width is the fixed width, not the widest line; the height is the line count
            // times the scaled spacing, truncated.
            return new Point(width, (int)(lines.Count * font.LineSpacing * scale));
        }

        /// <summary>
        /// Breaks text into lines no wider than width at the given scale, on spaces and on line
        /// breaks; a single word too long for a line gets a line of its own.
        /// </summary>
        public static List<string> Wrap(string text, SpriteFont font, float scale, int width)
        {
            List<string> result = new List<string>();
            // Carriage returns are dropped so \r\n and \n break alike; each paragraph starts a new
            // line.
            foreach (string paragraph in text.Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    // The length check lets the first word of a line in whatever its width, so an
                    // overlong word is never split or dropped.
                    if (line.Length > 0 && font.MeasureString(candidate).X * scale > width)
                    {
                        result.Add(line);
                        line = word;
                    }
                    else
                    {
                        line = candidate;
                    }
                }
                // The last line of each paragraph is always added, so empty text still gives one
                // empty line and one line of height.
                result.Add(line);
            }
            return result;
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (width == 0)
                return;
            float y = bounds.Top;
            foreach (string line in lines)
            {
                float x = bounds.Left + (width - font.MeasureString(line).X * scale) / 2f;
                spriteBatch.DrawString(font, line, new Vector2(x, y), color * Alpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                y += font.LineSpacing * scale;
            }
        }
    }

    /// <summary>
    /// A label on a coloured plate; the anchor places the plate's border.
    /// </summary>
    class BackgroundTextGameElement : TextGameElement
    {
        private static Point padding = new Point(12, 6);

        public Color BackgroundColor { get; set; }

        public BackgroundTextGameElement(Game game, string text, Point position, Color textColor, Color backgroundColor, Vector2 borderAnchor = default(Vector2), int? fontSize = null)
            : base(game, text, position, textColor, borderAnchor, fontSize)
        {
            BackgroundColor = backgroundColor;
        }

        protected override Point measure()
        {
            // Padding is added once per side; if ToRatio left (12, 6) unchanged, a 100×30 text
            // would give a 124×42 plate.
            return base.measure() + Configuration.ToRatio(padding) + Configuration.ToRatio(padding);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Configuration.PlainColor, bounds, BackgroundColor * Alpha);
            spriteBatch.DrawString(font, text, (bounds.Location + Configuration.ToRatio(padding)).ToVector2(), color * Alpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }
    }

    /// <summary>
    /// A filled rectangle with bounds fixed at construction, tinted by its colour and faded by
    /// Alpha.
    /// </summary>
    class RectangleGameElement : GameElement
    {
        private Color color;

        public RectangleGameElement(Game game, int x, int y, int width, int height, Color color) : base(game, new Rectangle(x, y, width, height))
        {
            this.color = color;
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Configuration.PlainColor, bounds, color * Alpha);
        }
    }
}
