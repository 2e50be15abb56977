/*
 * Builds the chat as a scrolling column of days. MessageManager.Add stores each line in the
 * conversation, finds or opens the day it belongs to, makes its element through create and starts
 * its entry animation. LoadDay rebuilds a stored day through create without storing or animating
 * anything. Each Update stacks the days from the top and then sets the scroll, snapping to
 * bottomScroll while followBottom holds and no scroll animation runs. The typing box and the end
 * text are not children: they are placed after the last day and drawn over the column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace EMMA.ConversationScreen
{
    /// <summary>
    /// The messages of one day under its date, stacked from the top with a margin between them.
    /// A day read back from the database starts unloaded, showing only its date.
    /// </summary>
    class DayOfMessages : GameElementContainer
    {
        /// <summary>
        /// X is the side margin beside bubbles, and Y is the gap between them.
        /// </summary>
        public static Point MessageMargin = Configuration.ToRatio(new Point(36, 22));

        private TextGameElement separator;

        public string ID { get; private set; }
        public bool IsLoaded { get; set; }
        public int NextY { get { return bounds.Height; } }
        public Rectangle SeparatorBounds { get { return separator?.Bounds ?? Rectangle.Empty; } }

        /// <summary>
        /// Starts one margin tall, so the first element sits a margin below the top.
        /// </summary>
        public DayOfMessages(Game game, string id, int width, bool withDate) : base(game, new Rectangle(0, 0, width, MessageMargin.Y))
        {
            ID = id;
            if (withDate)
            {
                // The ID must be four digits, month then day, because it gets a fixed year prefix
                // and is parsed exactly; any other form throws FormatException.
                DateTime date = DateTime.ParseExact($"2016{id}", "yyyyMMdd", CultureInfo.InvariantCulture);
                separator = new TextGameElement(game, Utils.DateString(date).ToUpper(), new Point(width / 2, NextY), Configuration.Grey,
                    new Vector2(0.5f, 0), Configuration.GetFontSize("message.date"));
                Append(separator);
            }
        }

        /// <summary>
        /// Adds an element placed at NextY and makes room for it.
        /// </summary>
        public void Append(GameElement element)
        {
            Add(element);
            // The new height is the element's bottom plus a margin, and that becomes the next
            // NextY. This holds only when the element was placed at NextY, as AppendSeparator and
            // MessageManager.create do.
            bounds.Height = element.Location.Y + element.Bounds.Height + MessageMargin.Y;
        }

        public void AppendSeparator(string text)
        {
            Append(new TextGameElement(Game, text, new Point(bounds.Width / 2, NextY), Configuration.Grey, new Vector2(0.5f, 0), Configuration.GetFontSize("message.date")));
        }

        public override void HandleInput(TouchManager touchManager)
        {
            // Loops over a copy, so a handler that changes the children does not break the loop.
            foreach (GameElement child in children.ToList())
                child.HandleInput(touchManager);
        }
    }

    /// <summary>
    /// The chat's scrolling list of days. In the conversation, each message is stored in the
    /// database by day and a new day opens under its date; in the intro (no screen), messages
    /// are Nour's and Majd's intro bubbles and nothing is stored. The list follows the newest
    /// message unless the player has scrolled up.
    /// </summary>
    class MessageManager : GameElementContainer, IMessageManager
    {
        /// <summary>
        /// Strips a leading "Majd =" speaker tag, with any spaces around the sign.
        /// </summary>
        private static readonly Regex speaker = new Regex(@"^\s*Majd\s*=\s*");

        private ConversationScreen screen;
        private DateTime? introTime;
        private Rectangle viewport;
        private float scroll;
        private bool followBottom;
        private Animation scrollAnimation;
        private bool typebox;
        private int typeboxY;
        private TextGameElement endText;

        public MessageManager(Game game, ConversationScreen screen, int y, int height)
            : base(game, new Rectangle(0, y, (game as TheGame).Viewport.Width, height))
        {
            this.screen = screen;
            // viewport is the fixed frame on screen, and location moves inside it as the list
            // scrolls.
            viewport = bounds;
            followBottom = true;
        }

        public MessageManager(Game game, DateTime time)
            : base(game, new Rectangle(0, Configuration.ToRatio(140), (game as TheGame).Viewport.Width, (game as TheGame).Viewport.Height - Configuration.ToRatio(140)))
        {
            // Without a screen this is the intro: nothing is stored, and every line becomes an
            // intro bubble. This time stamps each message added without one.
            introTime = time;
            viewport = bounds;
            followBottom = true;
        }

        private IEnumerable<DayOfMessages> days { get { return children.OfType<DayOfMessages>(); } }

        private int typeboxHeight { get { return Configuration.ToRatio(80); } }

        private int contentHeight
        {
            get
            {
                // Days are stacked with no gap between them, and each day carries its own margins.
                int height = days.Sum(day => day.Bounds.Height);
                if (typebox)
                    height += typeboxHeight + DayOfMessages.MessageMargin.Y;
                // The end stands clear of the footer bar, which the ended chat reaches down to.
                if (endText != null)
                    height += endText.Bounds.Height + DayOfMessages.MessageMargin.Y * 2 + Footer.Height;
                return height;
            }
        }

        /// <summary>
        /// Zero when the content fits; otherwise the negative offset that puts the content's end at
        /// the viewport's bottom. A 1000-pixel viewport with 1600 of content gives -600, and with
        /// 800 of content gives 0.
        /// </summary>
        private float bottomScroll { get { return Math.Min(0, viewport.Height - contentHeight); } }

        /// <summary>
        /// One pixel of slack absorbs float rounding.
        /// </summary>
        public bool IsFullScrolled { get { return followBottom || scroll <= bottomScroll + 1; } }

        public static string CleanMessageContent(string content)
        {
            return speaker.Replace(content, "").Trim();
        }

        public Message Add(int id, string content, DateTime? datetime, int y = 0, bool animate = true)
        {
            // The time falls back to the intro time, then to the clock.
            DateTime time = datetime ?? introTime ?? DateTime.Now;
            string dayID = Utils.DayID(time);
            // Stored raw, with any speaker tag, so LoadDay can work out the direction again.
            if (screen != null)
                Database.GetDB().AddMessage(content, dayID, Utils.TimeString(time));

            DayOfMessages day = days.LastOrDefault();
            // In the intro every message goes into the first day; in the conversation, a change of
            // day ID opens a new day.
            if (day == null || (screen != null && day.ID != dayID))
            {
                day = AddDay(dayID);
                // Marked loaded because its messages are added live. Otherwise a tap on its date
                // would run LoadDay and add the stored messages a second time.
                day.IsLoaded = true;
            }
            Message message = create(content, time, day);
            // Any incoming message removes the typing box.
            RemoveTypebox();
            if (message != null && animate)
                message.Appear();
            return message;
        }

        /// <summary>
        /// Makes the element for a stored line: a status separator, a picture, a voice message or
        /// a text bubble. Only a separator gives no Message.
        /// </summary>
        private Message create(string content, DateTime time, DayOfMessages day)
        {
            string clean = CleanMessageContent(content);
            // The direction is read from the raw content, before the speaker tag is removed.
            Message.Direction direction = Utils.WhatDirIsThis(content);
            int width = viewport.Width;
            Message message;
            Match match;
            // The intro parses no commands, so every line is a bubble. In the conversation the
            // checks run in order: status, picture, voice, then plain text. A voice message is
            // always on Nour's side.
            if (screen == null)
                message = direction == Message.Direction.Sent
                    ? new IntroScreen.MajdMessage(Game, clean, day.NextY, width)
                    : new IntroScreen.NourMessage(Game, clean, day.NextY, width);
            else if ((match = Utils.StatusCmdCheck.Match(clean)).Success)
            {
                day.AppendSeparator(StatusText(match.Groups[2].Value));
                return null;
            }
            else if ((match = Utils.PictureCmdCheck.Match(clean)).Success)
                message = direction == Message.Direction.Sent
                    ? new PictureMessageSent(Game, match.Groups[2].Value, width, day.NextY)
                    : new PictureMessageReceived(Game, match.Groups[2].Value, width, day.NextY);
            else if ((match = Utils.VocalCmdCheck.Match(clean)).Success)
                message = new VocalMessage(Game, match.Groups[2].Value, width, day.NextY, screen);
            else
                message = new ChatMessage(Game, clean, direction, width, day.NextY, time);
            // The element was built at the day's NextY, so Append can grow the day from it.
            day.Append(message);
            return message;
        }

        public static string StatusText(string status)
        {
            // Uses the same "status-..." keys as the header, prefixed with Nour's name.
            return $"Nour - {Constants.Get($"status-{status}")}";
        }

        /// <summary>
        /// A day of the chat under its date; a stored day without messages (the database always
        /// indexes the day it starts on) is left out.
        /// </summary>
        public DayOfMessages AddDay(string dayID)
        {
            // The intro skips this check, so a day is always made there.
            if (screen != null && Database.GetDB().GetMessagesForDay(dayID).Count == 0)
                return null;
            // Only conversation days show a date separator.
            DayOfMessages day = new DayOfMessages(Game, dayID, viewport.Width, screen != null);
            Add(day);
            return day;
        }

        /// <summary>
        /// Shows the stored messages of a day that was added unloaded, without animation.
        /// </summary>
        public void LoadDay(string dayID)
        {
            DayOfMessages day = days.FirstOrDefault(d => d.ID == dayID);
            // Unknown or already loaded days are left alone, so a day's stored messages are built
            // at most once here.
            if (day == null || day.IsLoaded)
                return;
            day.IsLoaded = true;
            foreach (IDictionary<string, string> stored in Database.GetDB().GetMessagesForDay(dayID))
            {
                DateTime time;
                // Times are parsed with the current language's format; when that fails, the
                // message takes midnight of its day.
                if (!DateTime.TryParseExact($"2016{dayID} {stored["Time"]}", $"yyyyMMdd {Configuration.TimeFormatter[Configuration.CurrentLanguage]}",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                    time = DateTime.ParseExact($"2016{dayID}", "yyyyMMdd", CultureInfo.InvariantCulture);
                // Uses create, not Add, so nothing is written back to the database and no entry
                // animation runs.
                create(stored["Content"], time, day);
            }
        }

        public void Clean()
        {
            RemoveTypebox();
        }

        public void ShowTypebox()
        {
            typebox = true;
        }

        public void RemoveTypebox()
        {
            typebox = false;
        }

        public void AddStatusSeparator(Database.NOUR_STATE state)
        {
            // Does nothing when there is no day yet.
            days.LastOrDefault()?.AppendSeparator(StatusText(state.ToString().ToLower()));
        }

        public void Clear()
        {
            // Drops every day along with the typing box and the end text, and goes back to
            // following the bottom.
            children.Clear();
            typebox = false;
            endText = null;
            scroll = 0;
            followBottom = true;
        }

        public void ResizeViewportOnY(int height)
        {
            // Only the visible height changes. A smaller viewport lowers bottomScroll, so content
            // that follows the bottom shifts up on the next Update.
            viewport.Height = height;
        }

        public void ScrollToBottom(bool animate)
        {
            followBottom = true;
            // A running scroll is stopped first, so only the new one drives scroll.
            scrollAnimation?.Cancel();
            scrollAnimation = null;
            if (animate)
            {
                // Eases over 300 ms from the current scroll to the bottom as it is now. While the
                // animation runs Update leaves scroll alone; once it clears, followBottom snaps to
                // any new bottom. Without animation, the snap happens on the next Update.
                scrollAnimation = new Animation(Game, (float value, bool isDone) =>
                {
                    scroll = value;
                    if (isDone)
                        scrollAnimation = null;
                }, new CubicOutInterpolator(scroll, bottomScroll, 300));
            }
        }

        public void OpenLastDayAndScrollToBottom(bool forceAnimation = false)
        {
            DayOfMessages last = days.LastOrDefault();
            // The last day is loaded first, so its messages count in the bottom offset.
            if (last != null)
                LoadDay(last.ID);
            ScrollToBottom(forceAnimation);
        }

        /// <summary>
        /// The end of the story, under the last message.
        /// </summary>
        public void End(bool fastScroll)
        {
            // Built once; later calls only scroll again.
            if (endText == null)
            {
                endText = new TextGameElement(Game, Constants.Get("end-message"), Point.Zero, Configuration.MainColor, new Vector2(0.5f, 0),
                    Configuration.GetFontSize("header.name"), (Game as TheGame).Fonts["End"]);
                endText.Initialize();
            }
            // fastScroll jumps straight to the end instead of easing there.
            ScrollToBottom(!fastScroll);
        }

        public override void HandleInput(TouchManager touchManager)
        {
            foreach (DayOfMessages day in days.ToList())
            {
                // A tap on an unloaded day's date loads that day.
                if (!day.IsLoaded && touchManager.IsTapped(day.SeparatorBounds))
                    LoadDay(day.ID);
                day.HandleInput(touchManager);
            }
            foreach (GestureSample drag in touchManager.Gestures(GestureType.FreeDrag, viewport))
            {
                scrollAnimation?.Cancel();
                scrollAnimation = null;
                // A drag moves the content by its vertical delta, kept between the bottom and the
                // top. With scroll at -600, bottom at -600 and a 50-pixel downward drag, scroll
                // becomes -550.
                scroll = MathHelper.Clamp(scroll + drag.Delta.Y, bottomScroll, 0);
                // Following resumes only when the player drags back to within a pixel of the
                // bottom.
                followBottom = scroll <= bottomScroll + 1;
                touchManager.ConsumeGesture(drag);
            }
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            int y = 0;
            foreach (DayOfMessages day in days)
            {
                // Days are stacked again on every frame, since loading or appending changes a
                // day's height.
                day.Move(0, y);
                y += day.Bounds.Height;
            }
            // The typing box sits right after the last day.
            typeboxY = y;
            if (followBottom && scrollAnimation == null)
                scroll = bottomScroll;
            // The whole column is shifted by the scroll inside the viewport.
            location = new Point(viewport.X, viewport.Y + (int)scroll);
            bounds.Height = contentHeight;
            base.Update(gameTime, translation);
            if (endText != null)
            {
                endText.Move(viewport.Center.X, y + (typebox ? typeboxHeight + DayOfMessages.MessageMargin.Y : 0) + DayOfMessages.MessageMargin.Y);
                // endText is not a child, so it is placed and updated here, below the typing box
                // when that shows and offset by the column's top.
                endText.Update(gameTime, new Point(0, bounds.Y));
            }
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
            if (typebox)
            {
                Rectangle box = new Rectangle(DayOfMessages.MessageMargin.X, bounds.Y + typeboxY, Configuration.ToRatio(150), typeboxHeight);
                spriteBatch.Draw(Configuration.PlainColor, box, Configuration.NourColor * Alpha);
                // Three dots that light up one after the other.
                int dot = Configuration.ToRatio(16);
                // Each dot stays lit for 300 ms, so a full round takes 900 ms.
                int lit = (int)(gameTime.TotalGameTime.TotalMilliseconds / 300) % 3;
                for (int i = 0; i < 3; i++)
                {
                    // Dot centres are two dot widths apart, which leaves one dot width between
                    // dots, with the middle dot centred on the box.
                    Rectangle r = new Rectangle(box.Center.X + (i - 1) * dot * 2 - dot / 2, box.Center.Y - dot / 2, dot, dot);
                    spriteBatch.Draw(Configuration.PlainColor, r, (i == lit ? Configuration.DarkGrey : Configuration.Grey) * Alpha);
                }
            }
            endText?.Draw(gameTime, spriteBatch);
        }
    }
}
