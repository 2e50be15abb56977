/*
 * Drives an Ink story line by line, turning each line into a conversation message, a timing or
 * music command, or a set of choices. Update acts only while State is Running. A pending line in
 * nextMessage is shown once timeBeforeNextMessage runs out, and a new line is pulled once the
 * message list is fully scrolled. Choices go to the footer with State set to Waiting until Choose
 * resumes the story. The one timer is shared: showing a line sets it to the animation time, and
 * fetching the next line adds its typing delay and any wait on top.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using EMMA.ConversationScreen;
using Ink.Runtime;
using Microsoft.Xna.Framework;
using static EMMA.Configuration;

namespace EMMA
{
    /// <summary>
    /// State moves NotLoaded, then Loaded by LoadContent, Running by Start, Waiting while choices
    /// are open, and Done once ReachedTheEnd finds nothing left.
    /// </summary>
    class StoryManager : GameComponent
    {
        protected int charCount = 0;

        /// <summary>
        /// Line read from the story but not yet shown; null means nothing is pending.
        /// </summary>
        protected string nextMessage = null;
        /// <summary>
        /// Milliseconds before the pending line shows or the choices open, reduced by the elapsed
        /// game time on each Update.
        /// </summary>
        protected double timeBeforeNextMessage = 0;

        protected Message.Direction lastDirection;

        /// <summary>
        /// Track id or sentinel from a music command; it is applied together with the line that
        /// follows the command, then cleared.
        /// </summary>
        protected int? nextMusic = null;

        public Story Story { get; internal set; }

        /// <summary>
        /// One slot per open choice, caching GetChoiceText's preview; an empty string means the
        /// slot is not previewed yet.
        /// </summary>
        public string[] currentChoices = null;
        protected bool isInWait = false;

        /// <summary>
        /// Timestamp given to each new message; the base class supplies none.
        /// </summary>
        protected virtual DateTime? time { get { return null;  } }

        public StoryManager(Game game) : base(game)
        {
            State = StoryState.NotLoaded;
            isInWait = false;

        }

        public StoryState State { get; protected set; }

        /// <summary>
        /// Moves State to Done only when the story cannot continue, no line is pending and no
        /// choice is offered.
        /// </summary>
        public bool ReachedTheEnd()
        {
            if (!Story.canContinue && nextMessage == null && Story.currentChoices.Count <= 0)
            {
                State = StoryState.Done;

                return true;
            }

            return false;
        }

        public virtual void LoadContent(string rawStory)
        {
            Story = new Story(rawStory);

            State = StoryState.Loaded;
        }

        public virtual void Start()
        {
            State = StoryState.Running;
        }

        /// <summary>
        /// The timer is reset, not added to: it becomes the message's animation time, or 0 if Add
        /// returns null, plus 3000 ms for a sent or received picture. nextMessage is left for the
        /// caller to clear.
        /// </summary>
        protected virtual Message AddMessage(IMessageManager messages, int id = 0, int y = 0)
        {
            Message message = messages.Add(id, nextMessage, time, y, true);

            addToCharCount(MessageManager.CleanMessageContent(nextMessage).Length);
            lastDirection = Utils.WhatDirIsThis(nextMessage);

            timeBeforeNextMessage = (message?.AnimationTime ?? 0f) +
                ((message is PictureMessageReceived || message is PictureMessageSent)? 3000 : 0);
            isInWait = false;

            return message;
        }
        protected virtual void addToCharCount(int n)
        {
            charCount += n;
        }

        public virtual void Update(GameTime gameTime, IMessageManager messages, IChoiceManager footer)
        {
            if (State == StoryState.Running)
            {
                updateRunning(gameTime, messages, footer);
            }
        }

        protected virtual void updateRunning(GameTime gameTime, IMessageManager messages, IChoiceManager footer)
        {
            if (nextMessage != null)
            {
                updateRunningWhenNextMessage(gameTime, messages);
                return;
            }

            if (Story != null && Story.canContinue && messages.IsFullScrolled)
            {
                consumeNextMessage();
                return;
            }

            if (Story != null && Story.currentChoices.Count > 0)
            {
                updateRunningWhenChoices(gameTime, messages, footer);
            }
        }

        protected virtual void updateRunningWhenNextMessage(GameTime gameTime, IMessageManager messages)
        {
            timeBeforeNextMessage -= gameTime.ElapsedGameTime.TotalMilliseconds;
            if (timeBeforeNextMessage <= 0)
            {
                if (nextMusic != null)
                {
                    (Game as TheGame).UpdateMusic(nextMusic.Value);
                    nextMusic = null;
                }
                // A fake command line is never shown; it clears the message list instead, and its
                // delay comes from computeTimeBeforeNextMessage.
                if (!Utils.FakeCmdCheck.Match(MessageManager.CleanMessageContent(nextMessage)).Success)
                {
                    AddMessage(messages);
                }
                else
                {
                    messages.Clean();
                }

                // When the list is scrolled to the bottom, the next line is fetched at once and
                // its delay is added to the animation time just set; otherwise updateRunning
                // fetches it after scrolling catches up.
                if (messages.IsFullScrolled)
                {
                    consumeNextMessage();
                }
                else
                {
                    nextMessage = null;
                }
            }

        }

        /// <summary>
        /// Setting State to Waiting stops Update from coming back here until Choose runs; old
        /// footer choices are emptied first.
        /// </summary>
        protected void updateRunningWhenChoices(GameTime gameTime, IMessageManager messages, IChoiceManager footer)
        {
            timeBeforeNextMessage -= gameTime.ElapsedGameTime.TotalMilliseconds;
            if (timeBeforeNextMessage <= 0)
            {
                State = StoryState.Waiting;

                if (footer.HasChoices)
                {
                    footer.EmptyAndClose();
                }

                currentChoices = new string[Story.currentChoices.Count];
                string[] choices = new string[Story.currentChoices.Count];

                for (int i = 0; i < Story.currentChoices.Count; i++)
                {
                    currentChoices[i] = "";

                    choices[i] = Story.currentChoices[i].text;
                }

                footer.AddChoices(choices);

                messages.Clean();
                footer.Open();
            }
        }


        /// <summary>
        /// Loops by recursion until a line becomes a message: wait, music and time-code commands
        /// and empty lines are handled and skipped. isFromChoice is passed on, so only the first
        /// real line after a choice gets the prefix. Returns false, adding 500 ms to the timer,
        /// when the story cannot continue.
        /// </summary>
        protected virtual bool consumeNextMessage(bool isFromChoice = false)
        {
            nextMessage = null;

            if (Story.canContinue)
            {
                // Achievements are checked before each Continue, from path visit counts and one
                // story variable. An unlock is requested on every call whose condition holds, and
                // skipped when no manager is set.
                if (Story.state.VisitCountAtPathString("alep_FAE") > 0 && Story.state.VisitCountAtPathString("autriche_158") > 0) TheGame.AchievementManager?.UnlockAchievement(this.Game, 0);
                if (Story.state.VisitCountAtPathString("serbie_087") > 0) TheGame.AchievementManager?.UnlockAchievement(this.Game, 1);
                if (Story.state.VisitCountAtPathString("bulgarie_A") > 0 || Story.variablesState["rencontre_yara_1"]?.Equals(1) == true) TheGame.AchievementManager?.UnlockAchievement(this.Game, 2);
                if (Story.state.VisitCountAtPathString("bulgarie_A") > 0 && Story.variablesState["rencontre_yara_1"]?.Equals(1) == true) TheGame.AchievementManager?.UnlockAchievement(this.Game, 3);
                if (Story.state.VisitCountAtPathString("athenes_201") > 0) TheGame.AchievementManager?.UnlockAchievement(this.Game, 4);
                if (Story.state.VisitCountAtPathString("bulgarie_X") > 0) TheGame.AchievementManager?.UnlockAchievement(this.Game, 5);
                if (Story.state.VisitCountAtPathString("patras_226") > 0 || Story.state.VisitCountAtPathString("croatie_056") > 0) TheGame.AchievementManager?.UnlockAchievement(this.Game, 6);
                if (Story.state.VisitCountAtPathString("rustine_Tarek_208") > 0) TheGame.AchievementManager?.UnlockAchievement(this.Game, 7);
                if (Story.state.VisitCountAtPathString("little_syria_C") > 0) TheGame.AchievementManager?.UnlockAchievement(this.Game, 8);
                if (Story.state.VisitCountAtPathString("lecaire_018") > 0) TheGame.AchievementManager?.UnlockAchievement(this.Game, 9);
                if (Story.state.VisitCountAtPathString("hongrie_103") > 0) TheGame.AchievementManager?.UnlockAchievement(this.Game, 10);
                if (Story.state.VisitCountAtPathString("roya_003") > 0) TheGame.AchievementManager?.UnlockAchievement(this.Game, 11);
                if (Story.state.VisitCountAtPathString("idomeni_322_bis") > 0) TheGame.AchievementManager?.UnlockAchievement(this.Game, 12);
                if (Story.state.VisitCountAtPathString("zaatari_006") > 0) TheGame.AchievementManager?.UnlockAchievement(this.Game, 13);
                if (Story.state.VisitCountAtPathString("calais_045") > 0) TheGame.AchievementManager?.UnlockAchievement(this.Game, 14);
                if (Story.state.VisitCountAtPathString("alep_FDA") > 0 || Story.state.VisitCountAtPathString("alep_FDB") > 0) TheGame.AchievementManager?.UnlockAchievement(this.Game, 15);
                if (Story.state.VisitCountAtPathString("alep_J") > 0) TheGame.AchievementManager?.UnlockAchievement(this.Game, 16);
                if (Story.state.VisitCountAtPathString("orestiada_020") > 0 || Story.state.VisitCountAtPathString("orestiada_021") > 0) TheGame.AchievementManager?.UnlockAchievement(this.Game, 17);
                if (Story.state.VisitCountAtPathString("athenes_175") > 0) TheGame.AchievementManager?.UnlockAchievement(this.Game, 18);

                nextMessage = TextMessage.SanitizeText(Story.Continue());

                Match commandMatch;

                commandMatch = Utils.WaitCmdCheck.Match(nextMessage);
                if (commandMatch.Success)
                {
                    // The invariant culture keeps a decimal point readable on every locale.
                    onWaitCmd(Convert.ToDouble(commandMatch.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture), commandMatch);
                    return consumeNextMessage(isFromChoice);
                }

                commandMatch = Utils.MusicCmdCheck.Match(nextMessage);
                if (commandMatch.Success)
                {
                    onMusicCmd(commandMatch);
                    return consumeNextMessage(isFromChoice);
                }

                commandMatch = Utils.TcCmdCheck.Match(nextMessage);
                if (commandMatch.Success)
                {
                    onTimeCodeCmd(commandMatch);
                    return consumeNextMessage(isFromChoice);
                }

                if (Utils.EmptyMessageCheck.IsMatch(nextMessage))
                {
                    return consumeNextMessage(isFromChoice);
                }


                onMessageCmd(isFromChoice);
                return true;
            }

            timeBeforeNextMessage += 500;
            return false;
        }


        /// <summary>
        /// Typing delay in milliseconds. speed is 72 divided by the integer value of Speed,
        /// truncated. The first 150 characters cost speed each and the rest cost half that, with a
        /// floor of 75 characters' worth. With a Speed value of 2, speed is 36: a 200-character
        /// line gives 150 × 36 + 50 × 18 = 6300, and a 20-character line gives 720, which is raised
        /// to the floor of 2700.
        /// </summary>
        protected virtual double computeTimeBeforeNextMessage(string nextMessage)
        {
            nextMessage = MessageManager.CleanMessageContent(nextMessage);
            // For a fake command, the delay is group 2 of the match on the field nextMessage
            // instead.
            Match commandMatch = Utils.FakeCmdCheck.Match(this.nextMessage);
            if (!commandMatch.Success)
            {
                double speed = 72 / (int)Speed;
                int cutoffPoint = 150;
                return Math.Max(Math.Min(nextMessage.Length, cutoffPoint) * speed + Math.Max(nextMessage.Length - cutoffPoint, 0) * (speed / 2), speed * (cutoffPoint / 2));
            }
            else
            {
                return double.Parse(commandMatch.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        protected virtual void onMusicCmd(Match match)
        {
            if(match.Groups[2].Value == Utils.MusicStopCmd)
            {
                // Stop and evolve are the sentinels that MusicManager.Change takes; any other
                // value is parsed as a track id and throws if it is not numeric.
                nextMusic = MusicManager.Stop;
            }
            else if(match.Groups[2].Value == Utils.MusicEvolveCmd)
            {
                nextMusic = MusicManager.Evolve;
            }
            else
            {
                nextMusic = int.Parse(match.Groups[2].Value);
            }
        }

        /// <summary>
        /// Group 3 sets the unit: 2 with m gives 120000 ms, and any other unit leaves the amount in
        /// milliseconds. The wait joins the timer only when Time is SpeedType.Normal, but the
        /// converted value is returned either way.
        /// </summary>
        protected virtual double onWaitCmd(double timeBeforeNextMessage, Match match)
        {
            switch (match.Groups[3].Value)
            {
                case "s": timeBeforeNextMessage *= 1000; break;
                case "m": timeBeforeNextMessage *= 60000; break;
                case "h": timeBeforeNextMessage *= 3600000; break;
            }

            if (Time == SpeedType.Normal)
            {
                this.timeBeforeNextMessage += timeBeforeNextMessage;
            }
            
            isInWait = true;
            return timeBeforeNextMessage;
        }

        /// <summary>
        /// The base ignores time codes, so those lines are simply skipped.
        /// </summary>
        protected virtual void onTimeCodeCmd(Match match)
        {
        }

        protected virtual double onMessageCmd(bool isFromChoice)
        {
            if (isFromChoice)
            {
                // A line reached from a choice is prefixed as sent by Majd, in the speaker syntax
                // that Utils.WhatDirIsThis reads.
                nextMessage = string.Format("Majd = {0}", nextMessage);
            }

            double timeBeforeNextMessage = computeTimeBeforeNextMessage(nextMessage);

            this.timeBeforeNextMessage += timeBeforeNextMessage;
            return timeBeforeNextMessage;
        }

        /// <summary>
        /// The timer goes to -1 before fetching and to 0 after, discarding the delay
        /// consumeNextMessage adds, so the first line after a choice shows on the next Update.
        /// </summary>
        public void Choose(int choiceIndex)
        {
            Story.ChooseChoiceIndex(choiceIndex);
            currentChoices = null;
        timeBeforeNextMessage = -1;

        State = StoryState.Running;
            consumeNextMessage(true);
            timeBeforeNextMessage = 0;
        }

        /// <summary>
        /// Previews what a choice leads to by saving the story state as JSON, choosing, reading one
        /// line and restoring the state, so the story does not advance. Usable only while
        /// currentChoices is set; an empty preview is recomputed on each call.
        /// </summary>
        public string GetChoiceText(int choiceIndex)
        {
            if (currentChoices[choiceIndex].Length > 0)
            {
                return currentChoices[choiceIndex];
            }

           string previousState = Story.state.ToJson();
            Story.ChooseChoiceIndex(choiceIndex);
            string toReturn = Story.Continue();
            Story.state.LoadJson(previousState);

            currentChoices[choiceIndex] = toReturn;

            return toReturn;
        }
    }
}
