/*
 * Drives the shared game through the conversation screen to check how the story arrives as a chat:
 * choices tapped and sent, the player's own lines held in the sender, scrolling that holds back
 * new lines, resuming after a quit, status lines, achievements, per-line delays and the
 * command-line parsers. Each test hands its work to the fixture's game thread with Run and starts
 * from Fresh, so no save or setting carries over from an earlier test. Game time moves only
 * through Step, StepUntil and Play. Taps and drags go straight to the top screen's HandleInputs,
 * outside any frame. Private state is read by field name through GameFixture.Field, so renaming a
 * field breaks these tests when they run, not when they compile.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EMMA.ConversationScreen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace EMMA.Tests
{
    /// <summary>
    /// The "game" collection shares one GameFixture and disables parallel runs, so every test class
    /// here takes turns on the same game and relies on Fresh for a known start.
    /// </summary>
    [Collection("game")]
    public class ConversationTests
    {
        private readonly GameFixture game;

        public ConversationTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void TheStoryPlaysAsAChatAndATappedChoiceIsSentAsMajdsReply()
        {
            game.Run(() =>
            {
                game.Fresh();
                ConversationScreen.ConversationScreen chat = game.NewConversation();
                Footer footer = GameFixture.Field<Footer>(chat, "footer");
                TextMessageToSend sender = GameFixture.Field<TextMessageToSend>(chat, "sender");
                // Choices are tapped only once the active panel is fully open, the same condition
                // Play checks before it taps.
                game.StepUntil(() => GameFixture.Field<FooterChoices>(footer, "active").IsFullyOpen);

                // Snapshot of the lines stored so far, taken while the choice waits; its count is
                // the baseline for the day.Count + 2 check further on, and day[2] shows that
                // command lines such as the picture are stored as rows like any message.
                List<IDictionary<string, string>> day = game.Db.GetMessagesForDay("0305").ToList();
                Assert.Equal("Majd, tu es réveillé ?", day[0]["Content"]);
                Assert.Equal("07:45", day[0]["Time"]);
                Assert.Equal("[picture alep]", day[2]["Content"]);
                Assert.Equal(StoryState.Waiting, chat.Story.State);

                List<GameElement> choices = GameFixture.Field<List<GameElement>>(GameFixture.Field<FooterChoices>(footer, "active"), "children");
                // Index 1 is the second choice; the tap only copies its text into the sender and
                // records index 1 as the last clicked choice, and nothing is stored until send is
                // tapped.
                game.Tap(choices[1].Bounds);
                Assert.Equal("Fais attention à toi, Nour.", GameFixture.Field<string>(sender, "text"));
                Assert.Equal(1, footer.LastClickedChoiceID);
                // Send stores the line with the "Majd = " prefix, records the choice in the
                // database under key "1" with the chosen index as Item2, and empties the sender.
                game.Tap(GameFixture.SendButton(chat));
                game.Step();

                Assert.Equal("Majd = Fais attention à toi, Nour.", game.Stored("0305").Last());
                Assert.Equal(1, game.Db.AllChoices()["1"].Item2);
                Assert.False(sender.HasText);
                game.StepUntil(() => !footer.IsOpen);
                // Two more rows than the snapshot: the sent reply plus Nour's answer, which must
                // be the last one.
                game.StepUntil(() => game.Stored("0305").Count == day.Count + 2);
                Assert.Equal("Promis. Je t'écris dès que je peux.", game.Stored("0305").Last());

                // A delayed call may queue another one from inside its own call.
                bool called = false;
                // The inner CallInMs is queued while the outer callback runs, so the list of
                // delayed calls grows while it is being worked through; two frames give each
                // queued call its turn.
                chat.CallInMs(0, () => chat.CallInMs(0, () => called = true));
                game.Step();
                game.Step();
                Assert.True(called);

                // Emoji choices wrap to a new row each time a row is full, the third one too.
                footer.AddChoices(Enumerable.Repeat(":1:", 20).ToArray());
                game.Step();
                // Twenty copies of one emoji must make exactly three distinct row Y positions, and
                // the nested loop checks every pair of bounds so that no two emojis overlap.
                List<Rectangle> emojis = GameFixture.Field<List<GameElement>>(GameFixture.Field<FooterChoices>(footer, "active"), "children").Select(emoji => emoji.Bounds).ToList();
                Assert.Equal(3, emojis.Select(emoji => emoji.Y).Distinct().Count());
                for (int i = 0; i < emojis.Count; i++)
                    for (int j = i + 1; j < emojis.Count; j++)
                        Assert.False(emojis[i].Intersects(emojis[j]), $"emojis {i} and {j} overlap");
            });
        }

        [Fact]
        public void MajdsOwnLineWaitsInTheSenderUntilThePlayerSendsIt()
        {
            game.Run(() =>
            {
                game.Fresh();
                ConversationScreen.ConversationScreen chat = game.NewConversation();
                TextMessageToSend sender = GameFixture.Field<TextMessageToSend>(chat, "sender");
                // Play would tap send itself, so the stop condition has to catch the player's line
                // while it still sits in the sender; done is checked before each frame, so Play
                // exits before its send branch runs.
                game.Play(chat, () => sender.HasText && game.Stored("0305").Contains("Me voilà à Izmir !"));
                Assert.Equal("Enfin ! Comment s'est passée la route ?", GameFixture.Field<string>(sender, "text"));

                int stored = game.Stored("0305").Count;
                // Forty frames of 250 ms is ten seconds of game time with the line unsent; an
                // unchanged count shows the story waits for the send rather than moving on by
                // itself.
                for (int i = 0; i < 40; i++)
                    game.Step(250);
                Assert.Equal(stored, game.Stored("0305").Count);

                // The tap stores the line within the input call, so the check right after it needs
                // no Step.
                game.Tap(GameFixture.SendButton(chat));
                Assert.Equal("Majd = Enfin ! Comment s'est passée la route ?", game.Stored("0305").Last());
                Assert.False(sender.HasText);
                game.StepUntil(() => game.Stored("0305").Count > stored + 1);
            });
        }

        [Fact]
        public void ScrollingUpHoldsNewLinesUntilTheChatIsBackAtTheBottom()
        {
            game.Run(() =>
            {
                game.Fresh();
                ConversationScreen.ConversationScreen chat = game.NewConversation();
                game.Play(chat, () => game.Stored("0305").Count >= 6);
                MessageManager messages = GameFixture.Field<MessageManager>(chat, "messages");
                // A chat that is fully scrolled follows each new line.
                Assert.True(messages.IsFullScrolled);

                // A free drag of 300 pixels downward from the screen centre moves the list away
                // from the bottom.
                game.Gesture(GestureType.FreeDrag, game.Game.Viewport.Center, new Vector2(0, 300));
                Assert.False(messages.IsFullScrolled);
                int stored = game.Stored("0305").Count;
                for (int i = 0; i < 60; i++)
                    game.Step(250);
                // The line already on its way still shows; the next ones wait.
                Assert.InRange(game.Stored("0305").Count, stored, stored + 1);
                // New baseline, so the check below counts only lines released after the return to
                // the bottom.
                stored = game.Stored("0305").Count;

                PictureGameElement down = GameFixture.Field<PictureGameElement>(chat, "scrollToBottom");
                // The scroll-to-bottom button is visible, with alpha above zero, while the list is
                // away from the bottom; tapping it scrolls back within the same input call.
                Assert.True(down.Alpha > 0);
                game.Tap(down.Bounds);
                Assert.True(messages.IsFullScrolled);
                game.StepUntil(() => game.Stored("0305").Count > stored);
            });
        }

        [Fact]
        public void AQuitSavesTheStoryAndANewStartGoesOnWithNoLineRepeatedOrLost()
        {
            game.Run(() =>
            {
                game.Fresh();
                ConversationScreen.ConversationScreen chat = game.NewConversation();
                // Quit while the next line is already taken from the story but not shown yet.
                game.StepUntil(() => game.Stored("0305").Count == 2 && GameFixture.Field<string>(chat.Story, "nextMessage") != null);
                // Backgrounding and then removing every screen is the quit this test checks; the
                // new conversation screen must rebuild from what was saved.
                game.Game.ScreenManager.ToBackground();
                game.Game.ScreenManager.RemoveAllScreens();

                ConversationScreen.ConversationScreen resumed = game.NewConversation();
                // Exactly four rows, in order, prove that the line taken from the story before the
                // quit shows up once and neither goes missing nor appears twice.
                game.StepUntil(() => game.Stored("0305").Count == 4);
                Assert.Equal(new[] { "Majd, tu es réveillé ?", "Le bus part dans une heure. Je quitte Alep aujourd'hui.", "[picture alep]", "Ma dernière photo de la ville." },
                    game.Stored("0305"));
                // Nour's status is restored together with the lines.
                Assert.Equal(Database.NOUR_STATE.ONLINE, resumed.Story.NourState);
            });
        }

        [Fact]
        public void StatusLinesChangeNourStatusAndSeparateTheChat()
        {
            game.Run(() =>
            {
                game.Fresh();
                ConversationScreen.ConversationScreen chat = game.NewConversation();
                // The status command itself is stored as a row, and the story's NourState changes
                // as soon as that row is handled.
                game.Play(chat, () => game.Stored("0305").Contains("[status busy]"));
                Assert.Equal(Database.NOUR_STATE.BUSY, chat.Story.NourState);
                // One frame lets the header and the message list show the new status before they
                // are read.
                game.Step();
                Header header = GameFixture.Field<Header>(chat, "header");
                Assert.Equal("Occupée", GameFixture.Field<string>(header, "status"));
                // The separator is a text element inside the newest day group, reading Nour's name
                // and the status label.
                DayOfMessages day = GameFixture.Field<List<GameElement>>(GameFixture.Field<MessageManager>(chat, "messages"), "children").OfType<DayOfMessages>().Last();
                Assert.Contains(GameFixture.Field<List<GameElement>>(day, "children").OfType<TextGameElement>(),
                    separator => GameFixture.Field<string>(separator, "text") == "Nour - Occupée");
            });
        }

        [Fact]
        public void ReachingAKnotUnlocksItsAchievement()
        {
            game.Run(() =>
            {
                // The achievement manager is process-wide, so the recorder replaces it only for
                // this play and the finally block puts the original back even if Play fails.
                IAchievementManager steam = TheGame.AchievementManager;
                Unlocked unlocked = new Unlocked();
                TheGame.AchievementManager = unlocked;
                try
                {
                    game.Fresh();
                    ConversationScreen.ConversationScreen chat = game.NewConversation();
                    // Playing until more than three rows are stored on that later day passes the
                    // two knots this test expects.
                    game.Play(chat, () => game.Stored("0307").Count > 3);
                }
                finally
                {
                    TheGame.AchievementManager = steam;
                }
                // athenes_201 is achievement 4 and meeting Yara achievement 2; serbie_087 comes later.
                Assert.Equal(new[] { 2, 4 }, unlocked.Indexes.Distinct().OrderBy(i => i));
            });
        }

        /// <summary>
        /// Records every unlocked index in call order; ShowAchievements does nothing.
        /// </summary>
        class Unlocked : IAchievementManager
        {
            public List<int> Indexes = new List<int>();

            public void UnlockAchievement(Microsoft.Xna.Framework.Game game, int identifier)
            {
                Indexes.Add(identifier);
            }

            public void ShowAchievements(Microsoft.Xna.Framework.Game game)
            {
            }
        }

        [Fact]
        public void TheDelayBeforeALineFollowsItsLengthAndTheReadingSpeed()
        {
            game.Run(() =>
            {
                game.Fresh();
                // A StoryManager with no screen, used only to call its private delay computation.
                EMMA.StoryManager story = new EMMA.StoryManager(game.Game);
                Func<string, double> delay = line =>
                {
                    // The line is set in the private nextMessage field as well as passed as the
                    // argument, so the computation sees the same line whichever one it reads.
                    typeof(EMMA.StoryManager).GetField("nextMessage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(story, line);
                    return (double)GameFixture.Call(story, "computeTimeBeforeNextMessage", line);
                };
                // Worked numbers: the four-character "Oui." expects 75 × 36 = 2700 ms, the same as
                // a 75-character line at 36 ms per character.
                Assert.Equal(75 * 36, delay("Oui."));
                // The speaker is not read.
                Assert.Equal(100 * 36, delay("Majd = " + new string('a', 100)));
                // 200 characters: the first 150 at 36 ms give 5400 ms, the other 50 at 18 ms give
                // 900 ms, 6300 ms in all.
                Assert.Equal(150 * 36 + 50 * 18, delay(new string('a', 200)));
                // A fake command's delay is its own number, taken as milliseconds.
                Assert.Equal(2000, delay("[fake 2000]"));
            });
        }

        [Fact]
        public void WaitsOnlyDelayAtNormalTimeAndAlwaysMoveTheStoryClock()
        {
            game.Run(() =>
            {
                // Time and the current culture are process-wide, so both are saved here and
                // restored in finally for the tests that follow.
                Configuration.SpeedType time = Configuration.Time;
                CultureInfo culture = CultureInfo.CurrentCulture;
                // A desktop that writes decimals with a comma reads "[wait 1.5s]" all the same.
                CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
                try
                {
                    // Plays the first day from a fresh start at the given speed and returns the
                    // delay still pending right after the busy status line.
                    Func<Configuration.SpeedType, double> pendingAfterBusy = speed =>
                    {
                        Configuration.Time = speed;
                        game.Fresh();
                        ConversationScreen.ConversationScreen chat = game.NewConversation();
                        // The first line at 07:45, "[wait 2s]", then the next line: 2.7 s each.
                        game.StepUntil(() => game.Stored("0305").Count == 1);
                        // 2.7 s + 2 s + 2.7 s = 7.4 s past the first line's 07:45; this runs at
                        // both speeds, so the wait moves the story clock the same at either.
                        Assert.Equal(new DateTime(2016, 3, 5, 7, 45, 7, 400), GameFixture.Field<DateTime>(chat.Story, "clock"));
                        // "[status busy]" is followed by "[wait 1.5s]" and the long pause to Izmir.
                        game.Play(chat, () => game.Stored("0305").Contains("[status busy]"));
                        return GameFixture.Field<double>(chat.Story, "timeBeforeNextMessage");
                    };
                    // Quick leaves exactly 1500 ms less pending than Normal, the length of the
                    // "[wait 1.5s]", so at Quick the wait moves only the clock and adds no delay.
                    Assert.Equal(1500, pendingAfterBusy(Configuration.SpeedType.Normal) - pendingAfterBusy(Configuration.SpeedType.Quick));
                }
                finally
                {
                    Configuration.Time = time;
                    CultureInfo.CurrentCulture = culture;
                }
            });
        }

        [Fact]
        public void CommandLinesAreToldApartFromMessages()
        {
            // The wait pattern puts the number in group 2 and the unit in group 3; the other
            // patterns keep their value in group 2.
            Assert.Equal("3", Utils.WaitCmdCheck.Match("[wait 3s]").Groups[2].Value);
            Assert.Equal("h", Utils.WaitCmdCheck.Match("[wait 2h]").Groups[3].Value);
            Assert.Equal(Utils.MusicEvolveCmd, Utils.MusicCmdCheck.Match("[music evolve]").Groups[2].Value);
            Assert.Equal("2000", Utils.FakeCmdCheck.Match("[fake 2000]").Groups[2].Value);
            Match tc = Utils.TcCmdCheck.Match("[tc 0305 14:20]");
            // The time-change pattern gives four two-digit groups from group 2 onward.
            Assert.Equal(new[] { "03", "05", "14", "20" }, tc.Groups.Cast<Group>().Skip(2).Select(g => g.Value));
            // A command counts only when it is the whole line; text before it leaves an ordinary
            // message.
            Assert.DoesNotMatch(Utils.WaitCmdCheck, "Je t'attends [wait 3s]");
            Assert.Matches(Utils.EmptyMessageCheck, "  ");
            // The "Majd = " prefix marks a line as sent; a line that starts with the name followed
            // by a comma is received.
            Assert.Equal(Message.Direction.Sent, Utils.WhatDirIsThis("Majd = [picture majd - mer]"));
            Assert.Equal(Message.Direction.Received, Utils.WhatDirIsThis("Majd, tu es là ?"));
            // The speaker prefix is stripped together with the surrounding and doubled spaces.
            Assert.Equal("[picture majd - mer]", MessageManager.CleanMessageContent(" Majd =  [picture majd - mer] "));
            // The curly apostrophe, ellipsis, curly quotes and en dash become plain ASCII, and the
            // outer spaces are trimmed.
            Assert.Equal("C'est... \"ça\" - oui", TextMessage.SanitizeText(" C\u2019est\u2026 \u201Cça\u201D \u2013 oui "));
            // The emoji code is the number between the colons.
            Assert.Equal(3, Emoji.EmojiCode(":3:"));
        }
    }
}
