/*
 * Runs the chat screen: a header, messages grouped by day, a sender box for the reply, and a
 * footer that slides open with choices, all driven by a StoryManager that reads a per-language
 * JSON story. Initialize creates the Story and the managers, and LoadContent and Start rely on
 * them. Each Update advances the story unless a pause is pending and fires timed callbacks. It
 * then re-lays out the sender, its background and the scroll button when the footer or sender
 * changes height. Backgrounding saves the story and queues notifications through two abstract
 * hooks.
 */
using System.Collections.Generic;
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Newtonsoft.Json.Linq;

namespace EMMA.ConversationScreen
{
    abstract class ConversationScreen : Screen
    {

        public StoryManager Story;

        // Helpers //

        public event EventHandler<string> ImageReceived
        {
            add
            {
                lock (this)
                {
                    this.imageReceived += value;
                }
            }
            remove
            {
                lock (this)
                {
                    this.imageReceived -= value;
                }
            }
        }

        private EventHandler<string> imageReceived;

        public void EmitImageReceived(string name)
        {
            var eventHandler = this.imageReceived;
            eventHandler?.Invoke(this, name);
        }

        /// <summary>
        /// The abstract dismissNotifications runs here, from the base constructor, before the
        /// subclass constructor body. The focus lists and timer list are created here, so handlers
        /// and CallInMs work before Initialize.
        /// </summary>
        public ConversationScreen() : base()
        {
            this.dismissNotifications();

            this.whenLoseFocus = new List<VoidVoidDelegate>();
            this.whenGainFocus = new List<VoidVoidDelegate>();
            this.callInMs = new List<Pair<int, VoidVoidDelegate>>();
        }

        /// <summary>
        /// Initialize the screen here
        /// </summary>
        public override void Initialize(ScreenManager screenManager)
        {
            base.Initialize(screenManager);

            // Init the header:
            this.header = new Header(Manager.Game, this);
            this.header.Initialize();
            
            // Init the footer:
            this.footer = new Footer(Manager.Game);
            this.footer.Initialize();

            // Init the sender & his bg:
            this.sender = new TextMessageToSend(Manager.Game, this.Manager.Viewport.Width, this.footer.Top);
            this.sender.Initialize();
            // The sender is moved up by its own height plus one message margin, which places it
            // above the footer.
            this.sender.MoveBy(new Point(0, -(this.sender.Bounds.Height + DayOfMessages.MessageMargin.Y)));

            // The background band spans the full width and extends one message margin above and
            // below the sender.
            this.senderBackground = new Rectangle(
                0,
                this.footer.Top - this.sender.Bounds.Height - 2 * DayOfMessages.MessageMargin.Y,
                this.Manager.Viewport.Width,
                this.sender.Bounds.Height + 2 * DayOfMessages.MessageMargin.Y);

            // Init messages
            this.messages = new MessageManager(
                    Manager.Game,
                    this,
                    this.header.Bounds.Height,
                    this.Manager.Viewport.Height - this.header.Bounds.Height - this.footer.VisibleHeight - DayOfMessages.MessageMargin.Y);
            this.messages.Initialize();

            this.Story = new StoryManager(Manager.Game, this);

            // The scroll-down button is anchored at the right edge, one margin above the sender
            // background.
            this.scrollToBottom = new PictureGameElement(Manager.Game, "pictos/conv_scrollDown", new Point(this.footer.Bounds.Width - DayOfMessages.MessageMargin.X, this.senderBackground.Top - DayOfMessages.MessageMargin.Y), new Point(-1, this.sender.Bounds.Height), new Vector2(1f));
            this.scrollToBottom.Initialize();

            this.pauseFor = 0;
        }

        /// <summary>
        /// Load content relative to this screen here
        /// </summary>
        override public void LoadContent()
        {
            this.loadStory();
        }

        /// <summary>
        /// On a language switch, the stored messages and that language's data are cleaned before
        /// loading. CatchUpLanguage runs only after the new story JSON is loaded. A missing story
        /// file for the language is silently ignored.
        /// </summary>
        private void loadStory(bool callCatchUpLanguageOnStory = false)
        {
            try
            {
                if (callCatchUpLanguageOnStory)
                {
                    Database db = Database.GetDB();
                    db.CleanMessages();
                    db.CleanLang(Configuration.CurrentLanguage);
                }

                using StreamReader reader = new StreamReader(TitleContainer.OpenStream($"Content/ink/prototype-{Configuration.CurrentLanguage}.json"));

                this.Story.LoadContent(reader.ReadToEnd());

                if (callCatchUpLanguageOnStory)
                {
                    this.Story.CatchUpLanguage();
                }
            }
            catch (FileNotFoundException)
            {
            }
        }

        /// <summary>
        /// Every stored date becomes a day in the message list, and only the last one is loaded.
        /// </summary>
        public void Start()
        {
            IList<DateTime> dates = Database.GetDB().GetDates();

            for (int i = 0; i < dates.Count; i++)
            {
                string dayID = Utils.DayID(dates[i]);
                this.messages.AddDay(dayID);
                if (i == dates.Count - 1)
                {
                    this.messages.LoadDay(dayID);
                }
            }

            this.ToForeground();
            // ToForeground sets a 3000 pause. That pause is set aside while one zero-time Update
            // lets the story act immediately. It is restored only if stored days exist, so a
            // brand-new conversation starts without waiting.
            double pauseAfterStart = this.pauseFor;
            this.pauseFor = 0;
            this.Update(new GameTime());
            if (dates.Count > 0)
            {
                this.pauseFor = pauseAfterStart;
            }

            // A story that has already finished gets the end layout without animation.
            if (this.Story.ReachedTheEnd())
            {
                this.thisIsTheEnd(false);
            }
        }

        /// <summary>
        /// Unload useless content relative to this screen here
        /// </summary>
        override public void UnloadContent()
        { 
        }

        /// <summary>
        /// Clears all visible state, then reloads the story with a language catch-up and restarts
        /// the screen.
        /// </summary>
        public override void UpdateLanguage()
        {
            this.header.UpdateLanguage();
            this.messages.Clear();
            this.footer.EmptyAndClose();
            this.sender.Reset();
            this.loadStory(true);
            this.Start();
        } 

        /// <summary>
        /// Update here
        /// </summary>
        override public void Update(GameTime gameTime)
        {
            // Save our important positions and sizes
            int footerVisibleHeight = this.footer.VisibleHeight;
            // These positions are captured before anything updates, so changes caused by the
            // story, footer or sender can be detected and passed on below.
            int senderTop = this.sender.Top;
            int senderBackgroundTop = this.senderBackground.Top;

            // Update the story if it's time
            if(this.pauseFor <= 0)
            {
                this.Story.Update(gameTime, this.messages, this.footer);
            }
            else
            {
                // Elapsed milliseconds are deducted and may overshoot below zero; PauseFor
                // discards that overshoot.
                this.pauseFor -= gameTime.ElapsedGameTime.Milliseconds;
            }

            // Due callbacks are removed in a second pass because the list cannot be modified while
            // it is being enumerated. The loop runs over a copy, so a callback may call CallInMs.
            IList<Pair<int, VoidVoidDelegate>> toRemove = new List<Pair<int, VoidVoidDelegate> >();
            foreach(Pair<int, VoidVoidDelegate> p in new List<Pair<int, VoidVoidDelegate> >(this.callInMs))
            {
                // Pair must be a reference type for this assignment to compile. The copied list
                // holds the same Pair objects, so the decrement is kept in callInMs.
                p.Item1 = p.Item1 - gameTime.ElapsedGameTime.Milliseconds;

                if(p.Item1 <= 0)
                {
                    p.Item2();
                    toRemove.Add(p);
                }
            }

            foreach(Pair<int, VoidVoidDelegate> p in toRemove)
            {
                this.callInMs.Remove(p);
            }

            // Update basic elements
            this.header.Update(gameTime);
            this.footer.Update(gameTime);

            // If footer size as changed, move the sender
            if (footerVisibleHeight != this.footer.VisibleHeight)
            {
                // deltah is positive when the footer shrank, and the sender and its background
                // move down by the same amount. Example: a visible height going from 300 to 100
                // moves both down 200.
                int deltah = footerVisibleHeight - this.footer.VisibleHeight;
                this.sender.MoveBy(new Point(0, deltah));
                this.senderBackground.Location = new Point(
                    this.senderBackground.Location.X,
                    this.senderBackground.Location.Y + deltah);
            }

            // Then update UI... the UI!
            this.sender.Update(gameTime);

            // If the sender changed, move the messages
            if (senderTop != this.sender.Top)
            {
                // The message viewport now ends one margin above the sender. The background is
                // regrown around the sender's new height and is kept one margin above it.
                this.messages.ResizeViewportOnY(this.sender.Top - DayOfMessages.MessageMargin.Y - this.header.Bottom);
                this.senderBackground.Height = this.sender.Bounds.Height + 2 * DayOfMessages.MessageMargin.Y;
                this.senderBackground.Location = new Point(this.senderBackground.Location.X, this.sender.Location.Y - DayOfMessages.MessageMargin.Y);
            }
            // If the scroll to bottom button changed, update it
            if(senderBackgroundTop != this.senderBackground.Top)
            {
                // The button follows the background by the same vertical delta.
                this.scrollToBottom.MoveBy(new Point(0, this.senderBackground.Top - senderBackgroundTop));
                this.scrollToBottom.Update(gameTime);
            }

            if (this.messages.Bottom - this.senderBackground.Top > 0)
            {
                // Alpha rises with how far the message list extends below the background top and
                // reaches 1 at 100 pixels. Example: an overlap of 40 gives 0.4.
                float p = (this.messages.Bottom - this.senderBackground.Top)/100f;
                this.scrollToBottom.Alpha = p;
            }
            this.messages.Update(gameTime);
        }

        /// <summary>
        /// The dude choosed
        /// </summary>
        public void Choose()
        {
            // When no choice was tapped, a random index in [0, currentChoices.Length) is picked,
            // seeded from the current millisecond.
            Random r = new Random(DateTime.Now.Millisecond);
            
            this.Story.Choose(
                this.footer.LastClickedChoiceID ?? r.Next(0, this.Story.currentChoices.Length),
                true);

            // After choosing, the messages scroll to the bottom and the footer and sender are
            // reset for the next turn.
            this.messages.ScrollToBottom(true);
            this.footer.EmptyAndClose();
            this.sender.Reset();
        }

        /// <summary>
        /// Override the text of the sender by a text or his default text
        /// </summary>
        /// <param name="text">The text to set or null to reset</param>
        /// <returns>The change in height</returns>
        public int SetTextInSender(string text = null)
        {
            // Only the reset path reports a height change: the sender's height after Reset minus
            // its BaseHeight. Setting text always returns 0.
            int deltah = 0;
            if(text != null)
            {
                this.sender.ChangeText(text);
            }
            else
            {
                this.sender.Reset();
                deltah = this.sender.Bounds.Height - this.sender.BaseHeight;
            }

            return deltah;
        }

        /// <summary>
        /// Handle inputs here
        /// </summary>
        override public void HandleInputs(GameTime gameTime, TouchManager touchManager)
        {
            // The button is hit-tested only while the list is not fully scrolled, which matches
            // when Draw shows it. Consuming the gestures keeps this tap from reaching the message
            // list as well.
            if (!this.messages.IsFullScrolled)
            {
                if (touchManager.IsTapped(this.scrollToBottom))
                {
                    touchManager.ConsumeGestures();
                    this.messages.OpenLastDayAndScrollToBottom();
                }
            }

            // While the story waits on a choice and the footer is open, a tapped choice previews
            // its cleaned text in the sender, and a sender tap commits the last clicked choice. In
            // any other case, a sender holding text sends through SendMajdMessage.
            if (this.Story.State == StoryState.Waiting && this.footer.IsOpen)
            {
                int? choiceID = this.footer.HandleInput(this.Manager.TouchManager);
                if(choiceID != null)
                    this.SetTextInSender(MessageManager.CleanMessageContent(this.Story.GetChoiceText((int)choiceID)));
                
                if (this.footer.LastClickedChoiceID != null)
                {
                    if (this.sender.IsTriggered(this.Manager.TouchManager))
                    {
                        (this.Manager.Game as TheGame).Vibrate();
                        this.Choose();
                    }
                }
            }
            else
            {
                if (this.sender.HasText)
                {
                    if (this.sender.IsTriggered(this.Manager.TouchManager))
                    {
                        (this.Manager.Game as TheGame).Vibrate();
                        this.Story.SendMajdMessage(this.messages, this);
                    }
                }
            }

            this.header.HandleInput(touchManager);
            this.messages.HandleInput(touchManager);

        }

        /// <summary>
        /// Called when visible
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            // Draw bg
            this.Manager.SpriteBatch.Draw(Configuration.PlainColor, this.Manager.Viewport, this.Manager.Viewport, Configuration.BackgroundColor);

            // Draw messages
            this.messages.Draw(gameTime, this.Manager.SpriteBatch);

            // Draw the scrollToBottom button
            if (!this.messages.IsFullScrolled)
            {
                // The button is drawn only when it can also be tapped.
                this.scrollToBottom.Draw(gameTime, this.Manager.SpriteBatch);
            }

            // Draw the sender
            this.sender.Draw(gameTime, this.Manager.SpriteBatch);

            // Draw the header & footer
            this.Manager.ResetMask();
            this.header.Draw(gameTime, this.Manager.SpriteBatch);
            this.footer.Draw(gameTime, this.Manager.SpriteBatch);
        }

        public override void ToBackground()
        {
            // The state is read before Save and the other calls change anything, so the
            // notification check uses the state the story was in when the screen left.
            StoryState lastState = this.Story.State;

            this.SetTextInSender();
            this.messages.RemoveTypebox();
            this.Story.Save(true, false);
            this.footer.EmptyAndClose();
            this.LoseFocus();

            // At normal speed, the next story notification is queued only if the story was running
            // and the notification's Time is at least 200. At quick speed, a generic reminder is
            // queued for one day later. Every path also queues the three-day reminder in the
            // second slot.
            if (Configuration.Time == Configuration.SpeedType.Normal)
            {
                Notification? nextNotification = this.Story.GetNextNotification();
                if (lastState == StoryState.Running && nextNotification != null && nextNotification.Value.Time >= 200)
                {
                    this.queueNotification(Utils.NotificationIDs[0], TextMessage.SanitizeText(nextNotification.Value.Content), Math.Max(nextNotification.Value.Time, 0));
                }
            }
            else if (Configuration.Time == Configuration.SpeedType.Quick)
            {
                this.queueNotification(Utils.NotificationIDs[0], Constants.Get("default-needs-you-message"), 1000 * 60 * 60 * 24); // one day
            }

            this.queueNotification(Utils.NotificationIDs[1], Constants.Get("default-needs-you-message"), 1000 * 60 * 60 * 24 * 3); // three days
        }
        public override void ToForeground()
        {
            // Pending timed callbacks are dropped on return, so none fire late. The screen then
            // opens the last day with a forced animation and pauses the story for 3000 before
            // starting it.
            this.callInMs.Clear();

            this.dismissNotifications();
            
            this.messages.OpenLastDayAndScrollToBottom(true/*force anim*/);

            this.pauseFor = 3000;

            // A status separator is added only once a state has been set.
            if (this.Story.NourState != Database.NOUR_STATE.NOT_SET) this.messages.AddStatusSeparator(this.Story.NourState);
            this.Story.Start(this.messages);
        }

        /// <summary>
        /// Pauses stack: n is added to the time left, after any negative overshoot is reset to
        /// zero. Example: pauseFor at -16 followed by PauseFor(500) gives 500.
        /// </summary>
        public void PauseFor(int n)
        {
            if (this.pauseFor < 0) this.pauseFor = 0;
            this.pauseFor += n;
        }

        protected abstract void queueNotification(int id, string text, long inMs);

        protected abstract void dismissNotifications();

        public override void LoseFocus()
        {
            foreach (VoidVoidDelegate del in this.whenLoseFocus)
            {
                del();
            }
        }

        public override void GainFocus()
        {
            foreach (VoidVoidDelegate del in this.whenGainFocus)
            {
                del();
            }
        }

        /// <summary>
        /// Only non-null handlers are registered, and the same delegate can be added more than
        /// once. RemoveFocusHandler removes one occurrence.
        /// </summary>
        public void AddFocusHandler(VoidVoidDelegate lose = null, VoidVoidDelegate gain = null)
        {
            if (lose != null) this.whenLoseFocus.Add(lose);
            if (gain != null) this.whenGainFocus.Add(gain);
        }

        public void RemoveFocusHandler(VoidVoidDelegate lose = null, VoidVoidDelegate gain = null)
        {
            if (lose != null && this.whenLoseFocus.Contains(lose)) this.whenLoseFocus.Remove(lose);
            if (gain != null && this.whenGainFocus.Contains(gain)) this.whenGainFocus.Remove(gain);
        }

        /// <summary>
        /// The delay counts down only through Update's elapsed milliseconds, so a callback fires on
        /// the first Update that brings it to zero or below. ToForeground discards any callbacks
        /// still pending.
        /// </summary>
        public void CallInMs(int ms, VoidVoidDelegate del)
        {
            this.callInMs.Add(new Pair<int, VoidVoidDelegate>(ms, del));
        }

        /// <summary>
        /// Hides the sender and lets the messages extend down to the viewport bottom. animate is
        /// inverted to become End's fast-scroll flag.
        /// </summary>
        private void thisIsTheEnd(bool animate = true)
        {
            this.sender.Alpha = 0.0f;
            this.sender.Update(new GameTime(), Point.Zero);
            this.messages.ResizeViewportOnY(this.Manager.Viewport.Height - this.header.Bottom);
            this.messages.End(!animate); // Convert animate to fastScroll
        }

        /// <summary>
        /// When the story is over, the sender fades linearly from its current alpha to 0, and the
        /// end layout is applied when the fade reports done.
        /// </summary>
        public void VocalHasEnded()
        {
            if (this.Story.ReachedTheEnd())
            {
                new Animation(this.Manager.Game, (float value, bool isDone) => {
                    this.sender.Alpha = value;
                    if (isDone)
                        this.thisIsTheEnd(true);
                }, new LinearInterpolator(this.sender.Alpha, 0.0f, 1000), 0);
            }
        }

        public void NewLocation()
        {
            this.header.MakeMapButtonGlow();
        }

        private IList<VoidVoidDelegate> whenLoseFocus;
        private IList<VoidVoidDelegate> whenGainFocus;
        private IList<Pair<int, VoidVoidDelegate>> callInMs;

        private Header          header;
        private MessageManager  messages;
        private Rectangle       senderBackground;
        private TextMessageToSend   sender;
        private Footer          footer;
        private PictureGameElement scrollToBottom;

        /// <summary>
        /// This is the time left before the story may update again. Update decrements it and it may
        /// go slightly negative.
        /// </summary>
        private double pauseFor;
    }
}
