using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;

namespace EMMA.ConversationScreen
{
    /// <summary>
    /// The main story as a chat: it keeps the story clock and Nour's status, hands Majd's own
    /// lines to the sender, records places, pictures and choices, and saves the story as it was
    /// when the last message was shown, so a restart neither repeats nor loses a line.
    /// </summary>
    class StoryManager : EMMA.StoryManager
    {
        private ConversationScreen screen;
        private MessageManager messages;
        private Database db;
        private DateTime clock;
        private bool clockSet;
        private string shownState;
        private bool waitingForMajd;
        private bool catchingUp;
        private int? lastLocation;
        private int choicesMade;
        private int messagesSinceChoice;
        private int messageCount;

        public Database.NOUR_STATE NourState { get; private set; }

        public int MapLocation { get { return Convert.ToInt32(Story?.variablesState["location"] ?? 0); } }

        protected override DateTime? time { get { return clock; } }

        public StoryManager(Game game, ConversationScreen screen) : base(game)
        {
            this.screen = screen;
            db = Database.GetDB();
        }

        /// <summary>
        /// Loads the story and, when the current language has a save, puts it back where it was.
        /// The clock resumes from the last stored message.
        /// </summary>
        public override void LoadContent(string rawStory)
        {
            base.LoadContent(rawStory);
            clock = db.GetCurrentDate();
            clockSet = db.GetMessagesForDay(Utils.DayID(clock)).Count > 0;
            Save? save = db.GetCurrentSave();
            if (save != null)
            {
                Story.state.LoadJson(save.Value.InkSave);
                NourState = (Database.NOUR_STATE)((int)save.Value.NourState + 1);
                int.TryParse(save.Value.LastChoicePath, out choicesMade);
                messagesSinceChoice = save.Value.PostChoiceMessageNumber;
                messageCount = save.Value.LastMessageID + 1;
                lastLocation = MapLocation;
            }
            shownState = Story.state.ToJson();
        }

        public void Start(MessageManager messages)
        {
            this.messages = messages;
            Start();
        }

        protected override void updateRunning(GameTime gameTime, IMessageManager messages, IChoiceManager footer)
        {
            // Majd's own line waits in the sender until the player sends it.
            if (!waitingForMajd)
                base.updateRunning(gameTime, messages, footer);
        }

        protected override double onMessageCmd(bool isFromChoice)
        {
            double delay = base.onMessageCmd(isFromChoice);
            clock = clock.AddMilliseconds(delay);
            if (catchingUp)
                return delay;
            if (Utils.WhatDirIsThis(nextMessage) == Message.Direction.Sent)
            {
                if (!isFromChoice)
                {
                    waitingForMajd = true;
                    screen.SetTextInSender(MessageManager.CleanMessageContent(nextMessage));
                }
            }
            else if (!Utils.StatusCmdCheck.IsMatch(nextMessage))
            {
                messages?.ShowTypebox();
            }
            return delay;
        }

        protected override double onWaitCmd(double timeBeforeNextMessage, Match match)
        {
            double wait = base.onWaitCmd(timeBeforeNextMessage, match);
            clock = clock.AddMilliseconds(wait);
            return wait;
        }

        /// <summary>
        /// [tc MMdd HH:mm] sets the clock; once the chat has begun, a jump of an hour or more is
        /// shown as a long pause, during which the conversation stands still.
        /// </summary>
        protected override void onTimeCodeCmd(Match match)
        {
            DateTime next = new DateTime(2016, int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value),
                int.Parse(match.Groups[4].Value), int.Parse(match.Groups[5].Value), 0);
            if (!catchingUp && clockSet && next - clock >= TimeSpan.FromHours(1))
                (Game as Desktop.TheGame)?.DoLongPause(clock, next);
            clock = next;
        }

        protected override Message AddMessage(IMessageManager messages, int id = 0, int y = 0)
        {
            string line = nextMessage;
            Message message = base.AddMessage(messages, id, y);
            shown(line);
            return message;
        }

        /// <summary>
        /// What follows a line becoming a message: its status, its picture, a new place, and the
        /// save.
        /// </summary>
        private void shown(string line)
        {
            string content = MessageManager.CleanMessageContent(line);
            Match match;
            if ((match = Utils.StatusCmdCheck.Match(content)).Success)
            {
                NourState = (Database.NOUR_STATE)Enum.Parse(typeof(Database.NOUR_STATE), match.Groups[2].Value.ToUpper());
            }
            else if (!catchingUp && (match = Utils.PictureCmdCheck.Match(content)).Success)
            {
                if (Utils.WhatDirIsThis(line) == Message.Direction.Received)
                    db.AddSelfie(match.Groups[2].Value, MapLocation, 0, 0, Vector2.Zero, true);
                screen.EmitImageReceived(match.Groups[2].Value);
            }
            if (MapLocation != lastLocation)
            {
                lastLocation = MapLocation;
                if (!catchingUp)
                {
                    db.AddPath(MapLocation);
                    screen.NewLocation();
                }
            }
            messagesSinceChoice++;
            messageCount++;
            clockSet = true;
            shownState = Story.state.ToJson();
            if (!catchingUp)
                Save(true, false);
        }

        public void SendMajdMessage(MessageManager messages, ConversationScreen screen)
        {
            if (!waitingForMajd)
                return;
            waitingForMajd = false;
            screen.SetTextInSender();
            AddMessage(messages);
            if (messages.IsFullScrolled)
                consumeNextMessage();
            else
                nextMessage = null;
        }

        /// <summary>
        /// Makes the choice; when stored, it is kept in the database under its rank among the
        /// choices made, so the story can be replayed in another language.
        /// </summary>
        public void Choose(int choiceIndex, bool store)
        {
            choicesMade++;
            messagesSinceChoice = 0;
            if (store)
                db.AddChoice(choiceIndex, choicesMade.ToString());
            Choose(choiceIndex);
        }

        /// <summary>
        /// Replays the story just loaded in the new language up to the point reached: the stored
        /// choices in order, then as many messages after the last one as were shown. The
        /// messages are stored again, in the new language.
        /// </summary>
        public void CatchUpLanguage()
        {
            int targetChoices = choicesMade, targetMessages = messagesSinceChoice;
            IDictionary<string, Tuple<int, int>> choices = db.AllChoices();
            catchingUp = true;
            nextMessage = null;
            waitingForMajd = false;
            NourState = Database.NOUR_STATE.NOT_SET;
            clock = db.GetCurrentDate();
            clockSet = false;
            choicesMade = messagesSinceChoice = messageCount = 0;
            bool fromChoice = false;
            Tuple<int, int> choice;
            while (choicesMade < targetChoices || messagesSinceChoice < targetMessages)
            {
                if (consumeNextMessage(fromChoice))
                {
                    fromChoice = false;
                    if (!Utils.FakeCmdCheck.IsMatch(MessageManager.CleanMessageContent(nextMessage)))
                    {
                        db.AddMessage(nextMessage, Utils.DayID(clock), Utils.TimeString(clock));
                        shown(nextMessage);
                    }
                    nextMessage = null;
                }
                else if (Story.currentChoices.Count > 0 && choices.TryGetValue((choicesMade + 1).ToString(), out choice))
                {
                    choicesMade++;
                    messagesSinceChoice = 0;
                    Story.ChooseChoiceIndex(choice.Item2);
                    fromChoice = true;
                }
                else
                {
                    break;
                }
            }
            catchingUp = false;
            nextMessage = null;
            nextMusic = null;
            currentChoices = null;
            timeBeforeNextMessage = 0;
            Save(true, false);
        }

        /// <summary>
        /// Writes the save of the current language: with fromShownMessage, the story as it was
        /// when the last message was shown (a line still pending is played again on resume);
        /// isNew adds an entry instead of replacing the current one.
        /// </summary>
        public void Save(bool fromShownMessage, bool isNew)
        {
            if (Story == null)
                return;
            db.Save(new EMMA.Save
            {
                InkSave = fromShownMessage ? shownState : Story.state.ToJson(),
                NourState = NourState == Database.NOUR_STATE.NOT_SET ? EMMA.NourState.Online : (EMMA.NourState)((int)NourState - 1),
                Time = clock,
                PausedAt = DateTime.Now.Ticks,
                TimeElapsed = (long)timeBeforeNextMessage,
                LastChoicePath = choicesMade.ToString(),
                PostChoiceMessageNumber = messagesSinceChoice,
                LastMessageID = messageCount - 1
            }, isNew);
        }

        /// <summary>
        /// The next line and how long until it shows, while one is pending.
        /// </summary>
        public Notification? GetNextNotification()
        {
            if (nextMessage == null)
                return null;
            return new Notification { Time = (long)timeBeforeNextMessage, Content = MessageManager.CleanMessageContent(nextMessage) };
        }

        /// <summary>
        /// Takes the story back to a save made at a place: the paths travelled after it are
        /// dropped and the save becomes the current one.
        /// </summary>
        public void RestartFromPoint(short locationID, EMMA.Save save)
        {
            db.CleanPathsAfter(locationID);
            db.Save(save);
            Story.state.LoadJson(save.InkSave);
        }
    }
}
