using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.ConversationScreen
{
    /// <summary>
    /// A bubble in a chat: its content (messageType) is drawn inside, its direction decides its
    /// side, colours and the offset it slides in from.
    /// </summary>
    class Message : GameElement
    {
        public enum Direction
        {
            Received, Sent
        }

        protected static float MessageWidthRatio = 0.75f;

        protected TextMessage messageType;
        protected MessageDirection messageDirection;
        private float offset;

        public Color ForegroundColor { get { return messageDirection?.ForegroundColor ?? Configuration.MainColor; } }
        public Color BackgroundColor { get { return messageDirection?.BackgroundColor ?? Color.Transparent; } }

        /// <summary>
        /// Milliseconds the entry animation takes; 0 for a message shown without one.
        /// </summary>
        public float AnimationTime { get; private set; }

        protected Message(Game game, int width) : base(game, new Rectangle(0, 0, width, 0))
        {
        }

        /// <summary>
        /// Slides the bubble in from its direction's appearance offset while it fades in.
        /// </summary>
        public void Appear()
        {
            AnimationTime = 400;
            float from = messageDirection.Appearance, to = messageDirection.AppearanceDone;
            Alpha = 0;
            offset = from;
            new Animation(Game, (float value, bool isDone) =>
            {
                offset = from + (to - from) * value;
                Alpha = value;
            }, new CubicOutInterpolator(0, 1, AnimationTime));
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            base.Update(gameTime, translation + new Point((int)offset, 0));
            messageType?.Update(gameTime, bounds.Location);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Configuration.PlainColor, bounds, BackgroundColor * Alpha);
            messageType?.Draw(gameTime, spriteBatch);
        }
    }

    abstract class MessageDirection
    {
        protected Message parent;

        protected MessageDirection(Message parent, Point position)
        {
            this.parent = parent;
            parent.Move(position);
        }

        public abstract Color ForegroundColor { get; }
        public abstract Color BackgroundColor { get; }
        public abstract float Appearance { get; }
        public abstract float AppearanceDone { get; }
    }

    /// <summary>
    /// Majd's side: right-aligned in the container, sliding in from the right.
    /// </summary>
    class MessageSent : MessageDirection
    {
        public MessageSent(Message parent, int containerWidth, int yPos)
            : base(parent, new Point(containerWidth - parent.Bounds.Width - DayOfMessages.MessageMargin.X, yPos)) { }

        public override Color ForegroundColor { get { return Configuration.MainColor; } }
        public override Color BackgroundColor { get { return Configuration.MajdColor; } }
        public override float Appearance { get { return Configuration.ToRatio(80); } }
        public override float AppearanceDone { get { return 0; } }
    }

    /// <summary>
    /// Nour's side: left-aligned, sliding in from the left.
    /// </summary>
    class MessageReceived : MessageDirection
    {
        public MessageReceived(Message parent, int yPos)
            : base(parent, new Point(DayOfMessages.MessageMargin.X, yPos)) { }

        public override Color ForegroundColor { get { return Configuration.MainColor; } }
        public override Color BackgroundColor { get { return Configuration.NourColor; } }
        public override float Appearance { get { return -Configuration.ToRatio(80); } }
        public override float AppearanceDone { get { return 0; } }
    }

    /// <summary>
    /// Text wrapped to its bubble's width, with ":N:" emojis drawn in the flow of the text. The
    /// bubble's height is set to fit it.
    /// </summary>
    class TextMessage : GameElement
    {
        private static readonly Regex emojiToken = new Regex(@":(\d+):");
        private const char emojiSpace = '\u00A0';

        protected Message parent;
        protected string text;
        protected SpriteFont font;
        protected Point padding;
        protected float scale;
        protected List<Emoji> emojis;

        public string Text { get { return text; } }

        public TextMessage(Message parent, string text, SpriteFont font = null) : base(parent.Game)
        {
            this.parent = parent;
            this.font = font ?? (parent.Game as TheGame).MainFont;
            scale = Utils.GetFontScale(Configuration.GetFontSize(Constants.Fonts.Message));
            padding = Configuration.ToRatio(new Point(24, 18));
            emojis = new List<Emoji>();
            this.text = wrap(text);
            bounds.Size = (this.font.MeasureString(this.text) * scale).ToPoint();
            parent.Resize(null, (int)measureStringHeightAtRatio(this.text) + padding.Y * 2);
        }

        /// <summary>
        /// Each emoji takes the room of a run of non-breaking spaces as wide as a line is high,
        /// then sits where its run ends up once the text is wrapped.
        /// </summary>
        private string wrap(string raw)
        {
            int lineHeight = (int)(font.LineSpacing * scale);
            int spaces = Math.Max(1, (int)Math.Ceiling(lineHeight / Math.Max(1f, font.MeasureString(emojiSpace.ToString()).X * scale)));
            string run = new string(emojiSpace, spaces);
            List<int> codes = new List<int>();
            string spaced = emojiToken.Replace(raw, m => { codes.Add(int.Parse(m.Groups[1].Value)); return run; });
            List<string> lines = CenteredWrappedTextGameElement.Wrap(spaced, font, scale, parent.Bounds.Width - padding.X * 2);
            int next = 0;
            for (int l = 0; l < lines.Count && next < codes.Count; l++)
            {
                for (int at = lines[l].IndexOf(run, StringComparison.Ordinal); at >= 0 && next < codes.Count; at = lines[l].IndexOf(run, at + spaces, StringComparison.Ordinal))
                {
                    Point position = new Point((int)(font.MeasureString(lines[l].Substring(0, at)).X * scale), l * lineHeight);
                    Emoji emoji = new Emoji(Game, codes[next++], 0, position, lineHeight);
                    emoji.Initialize();
                    emojis.Add(emoji);
                }
            }
            return string.Join("\n", lines);
        }

        protected float measureStringHeightAtRatio(string text)
        {
            return font.MeasureString(text).Y * scale;
        }

        /// <summary>
        /// Cleans a line of the story for the fonts, which only hold Latin-1: typographic quotes,
        /// dashes and ellipses become plain ones, and the line is trimmed.
        /// </summary>
        public static string SanitizeText(string text)
        {
            StringBuilder clean = new StringBuilder(text.Trim());
            clean.Replace('\u2019', '\'').Replace('\u2018', '\'').Replace('\u201C', '"').Replace('\u201D', '"')
                .Replace('\u2013', '-').Replace('\u2014', '-').Replace("\u2026", "...").Replace('\u00A0', ' ').Replace('\u202F', ' ');
            return clean.ToString();
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            bounds.Location = parent.Bounds.Location + padding;
            foreach (Emoji emoji in emojis)
            {
                emoji.Alpha = parent.Alpha;
                emoji.Update(gameTime, bounds.Location);
            }
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.DrawString(font, text, (parent.Bounds.Location + padding).ToVector2(), parent.ForegroundColor * parent.Alpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            foreach (Emoji emoji in emojis)
                emoji.Draw(gameTime, spriteBatch);
        }
    }

    /// <summary>
    /// The picture "emojis/N" at a height, keeping its aspect ratio.
    /// </summary>
    class Emoji : PictureGameElement
    {
        public Emoji(Game game, int emoji, int shift, Point position, int height)
            : base(game, $"emojis/{emoji}", position + new Point(shift, 0), new Point(-1, height), Vector2.Zero) { }

        /// <summary>
        /// The N of the first ":N:" in the text, 0 when there is none.
        /// </summary>
        public static int EmojiCode(string text)
        {
            Match match = Regex.Match(text, @":(\d+):");
            return match.Success ? int.Parse(match.Groups[1].Value) : 0;
        }
    }

    /// <summary>
    /// A text bubble of the chat, as narrow as its text allows, with its time under the text.
    /// </summary>
    class ChatMessage : Message
    {
        private string time;
        private float timeScale;
        private SpriteFont font;

        public ChatMessage(Game game, string text, Direction direction, int containerWidth, int yPos, DateTime time)
            : base(game, (int)(containerWidth * MessageWidthRatio))
        {
            font = (game as TheGame).MainFont;
            this.time = Utils.TimeString(time);
            timeScale = Utils.GetFontScale(Configuration.GetFontSize("message.time"));
            messageType = new TextMessage(this, text);
            Point timeSize = (font.MeasureString(this.time) * timeScale).ToPoint();
            int padding = Configuration.ToRatio(24);
            Resize(Math.Min(bounds.Width, Math.Max(messageType.Bounds.Width, timeSize.X) + padding * 2), bounds.Height + timeSize.Y);
            messageDirection = direction == Direction.Sent
                ? new MessageSent(this, containerWidth, yPos)
                : new MessageReceived(this, yPos);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
            Vector2 size = font.MeasureString(time) * timeScale;
            Vector2 position = new Vector2(bounds.Right - size.X - Configuration.ToRatio(16), bounds.Bottom - size.Y - Configuration.ToRatio(8));
            spriteBatch.DrawString(font, time, position, Configuration.Grey * Alpha, 0f, Vector2.Zero, timeScale, SpriteEffects.None, 0f);
        }
    }

    /// <summary>
    /// A picture in a bubble, as wide as a text bubble at most.
    /// </summary>
    abstract class PictureMessage : Message
    {
        protected Texture2D picture;
        private int padding;

        protected PictureMessage(Game game, Texture2D picture, Direction direction, int containerWidth, int yPos)
            : base(game, (int)(containerWidth * MessageWidthRatio))
        {
            this.picture = picture;
            padding = Configuration.ToRatio(12);
            Resize(null, (bounds.Width - padding * 2) * picture.Height / Math.Max(picture.Width, 1) + padding * 2);
            messageDirection = direction == Direction.Sent
                ? new MessageSent(this, containerWidth, yPos)
                : new MessageReceived(this, yPos);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
            Rectangle inner = bounds;
            inner.Inflate(-padding, -padding);
            spriteBatch.Draw(picture, inner, Color.White * Alpha);
        }
    }

    /// <summary>
    /// A picture from Nour, the texture "selfies/name".
    /// </summary>
    class PictureMessageReceived : PictureMessage
    {
        public PictureMessageReceived(Game game, string name, int containerWidth, int yPos)
            : base(game, game.Content.Load<Texture2D>($"selfies/{name}"), Direction.Received, containerWidth, yPos) { }
    }

    /// <summary>
    /// The selfie Majd took with the camera, composed again from its database entry.
    /// </summary>
    class PictureMessageSent : PictureMessage
    {
        public PictureMessageSent(Game game, string name, int containerWidth, int yPos)
            : base(game, CameraScreen.CameraComposition.GetFromDatabase(game, name, name), Direction.Sent, containerWidth, yPos) { }
    }

    /// <summary>
    /// A voice message from Nour: a tap plays the Song "vocals/name", another pauses it; the
    /// progress shows as a bar. The conversation is told when it has played to its end.
    /// </summary>
    class VocalMessage : Message
    {
        private string name;
        private ConversationScreen screen;
        private MediaPlayer player;
        private bool paused;
        private float progress;
        private Texture2D play, pause;
        private SpriteFont font;
        private float scale;

        public VocalMessage(Game game, string name, int containerWidth, int yPos, ConversationScreen screen)
            : base(game, (int)(containerWidth * MessageWidthRatio))
        {
            this.name = name;
            this.screen = screen;
            font = (game as TheGame).MainFont;
            scale = Utils.GetFontScale(Configuration.GetFontSize("message.time"));
            play = game.Content.Load<Texture2D>("pictos/conv_play");
            pause = game.Content.Load<Texture2D>("pictos/conv_pause");
            Resize(null, Configuration.ToRatio(130));
            messageDirection = new MessageReceived(this, yPos);
        }

        public bool IsPlaying { get { return player != null && player.IsPlaying; } }

        public override void HandleInput(TouchManager touchManager)
        {
            if (!touchManager.IsTapped(this))
                return;
            (Game as TheGame).PlayValidationSound();
            if (player == null)
            {
                player = new Desktop.DesktopVocalPlayer(Game, $"vocals/{name}.wav");
                player.Start();
            }
            else if (player.IsPlaying)
            {
                player.Pause();
                paused = true;
            }
            else
            {
                if (paused)
                    player.Resume();
                else
                    player.SeekTo(0);
                paused = false;
            }
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            base.Update(gameTime, translation);
            if (player == null || paused)
                return;
            if (player.IsPlaying)
            {
                progress = player.Duration > 0 ? MathHelper.Clamp(player.CurrentPosition / (float)player.Duration, 0, 1) : 0;
            }
            else if (progress >= 0)
            {
                // It stopped by itself: it has played to its end.
                progress = -1;
                screen?.VocalHasEnded();
            }
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
            int margin = Configuration.ToRatio(15);
            Rectangle icon = new Rectangle(bounds.Left + margin, bounds.Top + margin, bounds.Height - margin * 2, bounds.Height - margin * 2);
            spriteBatch.Draw(IsPlaying ? pause : play, icon, Color.White * Alpha);
            Rectangle bar = new Rectangle(icon.Right + margin, bounds.Center.Y, bounds.Right - icon.Right - margin * 2, Configuration.ToRatio(6));
            spriteBatch.Draw(Configuration.PlainColor, bar, Configuration.LightGrey * Alpha);
            bar.Width = (int)(bar.Width * (progress < 0 ? 1 : progress));
            spriteBatch.Draw(Configuration.PlainColor, bar, Configuration.DarkGrey * Alpha);
            spriteBatch.DrawString(font, Constants.Get("vocal-message"), new Vector2(icon.Right + margin, icon.Top), Configuration.Grey * Alpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }
    }
}
