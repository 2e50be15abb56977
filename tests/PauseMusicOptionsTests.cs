/*
 * Checks the long pause that follows a jump of the story clock, the music manager and a desktop
 * media player, the ending voice message and the options screen, each on the shared fixture game
 * from a Fresh start. Play drives choices and sends until a condition holds, Step and StepUntil
 * move game time, and taps go straight to the top screen. Configuration and the database persist
 * between tests, so the options test restores the font size before it leaves; Fresh resets the
 * rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EMMA.ConversationScreen;
using Microsoft.Xna.Framework;
using Xunit;

namespace EMMA.Tests
{
    [Collection("game")]
    public class PauseMusicOptionsTests
    {
        private readonly GameFixture game;

        public PauseMusicOptionsTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void AJumpOfTheStoryClockShowsTheLongPauseWhileTheChatWaits()
        {
            game.Run(() =>
            {
                game.Fresh();
                ConversationScreen.ConversationScreen chat = game.NewConversation();
                // Play stops as soon as the long pause screen is on top; the desktop screen
                // switches to its long-pause kind at the same moment, and the pause's target time
                // is read from the screen's private to field.
                game.Play(chat, () => game.Top is Desktop.LongPauseScreen);
                Assert.IsType<Desktop.LongPauseDesktopScreen>(GameFixture.Field<object>(game.Game, "desktopScreen"));
                Assert.Equal(new DateTime(2016, 3, 5, 14, 20, 1), GameFixture.Field<DateTime>(game.Top, "to"));

                int stored = game.Stored("0305").Count;
                // Five seconds of game time during the pause must store nothing.
                for (int i = 0; i < 20; i++)
                    game.Step(250);
                Assert.Equal(stored, game.Stored("0305").Count);

                // When the pause screen leaves, the desktop screen goes back to null and stored
                // lines resume, timed from the jump onward.
                game.StepUntil(() => !(game.Top is Desktop.LongPauseScreen));
                Assert.Null(GameFixture.Field<object>(game.Game, "desktopScreen"));
                game.StepUntil(() => game.Stored("0305").Count > stored);
                Assert.StartsWith("14:2", game.Db.GetMessagesForDay("0305").Last()["Time"]);

                game.Play(chat, () => game.Stored("0306").Count > 0);
                // GetDates may begin with entries for an earlier day ID; SkipWhile drops those,
                // leaving exactly the two days played.
                Assert.Equal(new[] { "0305", "0306" }, game.Db.GetDates().Select(Utils.DayID).SkipWhile(day => day == "0304"));
            });
        }

        [Fact]
        public void MusicPlaysTheTrackAskedForOnlyWhileMusicIsOn()
        {
            game.Run(() =>
            {
                game.Fresh();
                MusicManager music = game.Game.MusicManager;
                // UpdateMusic returns the track it was given and starts a player for it while
                // music is on.
                Assert.Equal(1, game.Game.UpdateMusic(1));
                Assert.True(GameFixture.Field<MediaPlayer>(music, "player").IsPlaying);
                // Evolve moves the current player to part 2; Stop disposes it, leaving the player
                // field null.
                music.Change(MusicManager.Evolve);
                Assert.Equal(2, GameFixture.Field<int>(music, "part"));
                music.Change(MusicManager.Stop);
                Assert.Null(GameFixture.Field<MediaPlayer>(music, "player"));

                Configuration.Music = false;
                // With music off, Change still returns the track asked for but creates no player.
                Assert.Equal(2, music.Change(2));
                Assert.Null(GameFixture.Field<MediaPlayer>(music, "player"));

                // A sound that doesn't loop stops playing at its end, one second on.
                MediaPlayer once = new Desktop.DesktopMediaPlayer(game.Game, "music/1-1.wav");
                once.Looping = false;
                once.Start();
                Assert.True(once.IsPlaying);
                Thread.Sleep(1500);
                Assert.False(once.IsPlaying);
                once.Dispose();
            });
        }

        [Fact]
        public void TheFinalVoiceMessagePlaysAndTheEndedStoryStaysEnded()
        {
            game.Run(() =>
            {
                game.Fresh();
                ConversationScreen.ConversationScreen chat = game.NewConversation();
                // Play keeps to choice index 1 all the way to the end; the final track is 2, and
                // the last row of the last day is the voice message.
                game.Play(chat, () => chat.Story.ReachedTheEnd());
                Assert.Equal(2, game.Game.MusicManager.Current);
                Assert.Equal("[VOCAL fin]", game.Stored("0309").Last());

                MessageManager messages = GameFixture.Field<MessageManager>(chat, "messages");
                // Exactly one voice message element across all day groups.
                VocalMessage vocal = GameFixture.Field<List<GameElement>>(messages, "children").Cast<DayOfMessages>()
                    .SelectMany(day => GameFixture.Field<List<GameElement>>(day, "children")).OfType<VocalMessage>().Single();
                game.Step();
                game.Tap(vocal.Bounds);
                Assert.True(vocal.IsPlaying);
                TextMessageToSend sender = GameFixture.Field<TextMessageToSend>(chat, "sender");
                // Each round adds 100 ms of game time and sleeps 50 ms of real time, since the
                // voice message plays in real time while the end text arrives through frames; at
                // most 200 rounds.
                for (int i = 0; i < 200 && GameFixture.Field<TextGameElement>(messages, "endText") == null; i++)
                {
                    game.Step(100);
                    Thread.Sleep(50);
                }
                Assert.NotNull(GameFixture.Field<TextGameElement>(messages, "endText"));
                // Once the story ends the sender is hidden with alpha zero.
                Assert.Equal(0, sender.Alpha);

                game.Game.ScreenManager.RemoveAllScreens();
                // A screen rebuilt from storage is already ended, with the sender hidden and the
                // end text present before any frame.
                ConversationScreen.ConversationScreen again = game.NewConversation();
                Assert.Equal(0, GameFixture.Field<TextMessageToSend>(again, "sender").Alpha);
                Assert.NotNull(GameFixture.Field<TextGameElement>(GameFixture.Field<MessageManager>(again, "messages"), "endText"));
            });
        }

        [Fact]
        public void TheOptionsChangeAndStoreEachSetting()
        {
            game.Run(() =>
            {
                game.Fresh();
                ConversationScreen.ConversationScreen chat = game.NewConversation();
                // Seven stored rows include the player's reply at index 4, which the language
                // check reads.
                game.Play(chat, () => game.Stored("0305").Count >= 7);
                List<string> french = game.Stored("0305");
                game.Tap(GameFixture.Field<PictureGameElement>(GameFixture.Field<Header>(chat, "header"), "optionsButton").Bounds);
                OptionsScreen.OptionsScreen options = Assert.IsType<OptionsScreen.OptionsScreen>(game.Top);
                // Buttons are read by index from the options screen's private list, and the taps
                // below use them in this order: 0 language, 1 speed, 2 font size, 3 sound, 4
                // music, 5 back to the intro.
                Func<int, Rectangle> button = i => GameFixture.Field<List<KeyValuePair<OptionsScreen.Button, Action>>>(options, "buttons")[i].Key.Bounds;

                // Switching language rewrites the stored rows in place, with the same count but
                // translated content, and retitles the desktop's close text.
                game.Tap(button(0));
                Assert.Equal("en", game.Db.GetConfiguration("current-language"));
                List<string> english = game.Stored("0305");
                Assert.Equal(french.Count, english.Count);
                Assert.Equal("Majd, are you awake?", english[0]);
                Assert.Equal("Majd = Take care of yourself, Nour.", english[4]);
                Assert.Equal("Turn off the phone", GameFixture.Field<string>(GameFixture.Field<object>(game.Game, "closeText"), "text"));

                game.Tap(button(1));
                Assert.Equal(Configuration.SpeedType.Quick, Configuration.Speed);
                // Quick speed is stored as "4".
                Assert.Equal("4", game.Db.GetConfiguration("current-speed"));
                game.Tap(button(3));
                Assert.Equal("False", game.Db.GetConfiguration("sound-on-off"));
                game.Tap(button(4));
                Assert.False(Configuration.Music);
                Assert.Equal("False", game.Db.GetConfiguration("music-on-off"));

                // A font size change replaces the conversation screen with a new
                // NoNotificationConversationScreen that keeps the stored rows unchanged.
                game.Tap(button(2));
                Assert.Equal(Configuration.FontSizes.Large, Configuration.FontSize);
                ConversationScreen.ConversationScreen rebuilt = Assert.IsType<NoNotificationConversationScreen>(game.Top);
                Assert.NotSame(chat, rebuilt);
                Assert.Equal(english, game.Stored("0305"));
                // Puts the font size back, stores that, and resets the game, so later tests start
                // small; the options are then reopened from the game's new conversation screen.
                Configuration.FontSize = Configuration.FontSizes.Small;
                game.Game.ChangeConfiguration("current-font-size", "0");
                game.Game.Reset();

                game.Tap(GameFixture.Field<PictureGameElement>(GameFixture.Field<Header>(game.Game.ConversationScreen, "header"), "optionsButton").Bounds);
                options = Assert.IsType<OptionsScreen.OptionsScreen>(game.Top);
                // The last button returns to the intro and clears the current save.
                game.Tap(button(5));
                Assert.IsType<IntroScreen.IntroScreen>(game.Top);
                Assert.Null(game.Db.GetCurrentSave());
            });
        }
    }
}
