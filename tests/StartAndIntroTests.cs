/*
 * Tests the game's start on a shared fixture, running each check inside game.Run and driving the
 * game by tapping points and stepping frames until a condition holds. The first test checks the
 * layout on launch. The second walks a fresh game from the splash through the intro chats and
 * title into the conversation. The third stores messages, rebuilds the splash, and checks that a
 * tap resumes a new conversation screen without storing more.
 */
using System.Linq;
using EMMA.ConversationScreen;
using Microsoft.Xna.Framework;
using Xunit;

namespace EMMA.Tests
{
    [Collection("game")]
    public class StartAndIntroTests
    {
        private readonly GameFixture game;

        public StartAndIntroTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void TheGameOpensOnTheSplashWithThePhoneCentred()
        {
            game.Run(() =>
            {
                Assert.IsType<SplashScreen.SplashScreen>(game.FirstScreen);
                Assert.IsType<Desktop.SplashDesktopScreen>(game.FirstDesktopScreen);
                Rectangle screen = game.Game.GraphicsDevice.Viewport.Bounds;
                // The phone is centred: with a 1920-wide screen and a 720-wide viewport, X is
                // (1920 - 720) / 2 = 600.
                Assert.Equal((screen.Size - game.Game.Viewport.Size) / new Point(2), game.Game.PhoneLocation);
                Assert.Equal(screen.Height - Configuration.ToRatio(200), game.Game.Viewport.Height);
            });
        }

        [Fact]
        public void TheSplashLeadsThroughTheIntroChatsAndTitleToTheConversation()
        {
            game.Run(() =>
            {
                game.Fresh();
                game.Game.ScreenManager.AddScreen(new SplashScreen.SplashScreen(game.Game), true, true);
                // The tap lands outside the viewport, yet it still moves the splash on to the
                // intro as the only screen.
                game.Tap(new Point(-500, -500));
                IntroScreen.IntroScreen intro = Assert.IsType<IntroScreen.IntroScreen>(game.Top);
                Assert.Single(game.Screens);

                // The splash overlay slides and fades out once: an overlay shown after it stays.
                game.StepUntil(() => GameFixture.Field<object>(game.Game, "desktopScreen") == null, 16);
                // The title overlay is shown only after the splash overlay is gone, so the check
                // after 20 steps shows it is not faded out the same way.
                game.Game.DesktopTitle();
                for (int i = 0; i < 20; i++)
                    game.Step(50);
                Assert.IsType<Desktop.TitleDesktopScreen>(GameFixture.Field<object>(game.Game, "desktopScreen"));

                // Waits until the intro's message list is taller than 200 before checking the
                // music manager's current value.
                game.StepUntil(() => GameFixture.Field<MessageManager>(intro, "messages")?.Bounds.Height > 200);
                Assert.Equal(5, game.Game.MusicManager.Current);

                // The first press shows the hint, the second skips to the title.
                game.Tap(game.Game.Viewport);
                Assert.True(GameFixture.Field<bool>(intro, "canSkip"));
                game.Tap(game.Game.Viewport);
                // Waits for the skip-to-next flag and for the fade to clear; the title overlay
                // stays through the skip.
                game.StepUntil(() => GameFixture.Field<bool>(intro, "canSkipToNext") && GameFixture.Field<Animation>(intro, "fade") == null);
                Assert.IsType<Desktop.TitleDesktopScreen>(GameFixture.Field<object>(game.Game, "desktopScreen"));

                game.Tap(game.Game.Viewport);
                game.StepUntil(() => game.Top is ConversationScreen.ConversationScreen);
                Assert.Single(game.Screens);
                Assert.Equal(StoryState.Running, game.Game.ConversationScreen.Story.State);
                Assert.Equal(MusicManager.Stop, game.Game.MusicManager.Current);
            });
        }

        [Fact]
        public void WithASaveTheSplashLeadsStraightToTheConversationAsItWas()
        {
            game.Run(() =>
            {
                game.Fresh();
                ConversationScreen.ConversationScreen first = game.NewConversation();
                // The stored count is kept so the resume can be shown to add no messages.
                game.StepUntil(() => game.Db.GetMessagesForDay("0305").Count >= 2);
                int stored = game.Db.GetMessagesForDay("0305").Count;
                game.Game.ScreenManager.RemoveAllScreens();

                game.Game.ScreenManager.AddScreen(new SplashScreen.SplashScreen(game.Game), true, true);
                game.Tap(new Point(10, 10));
                ConversationScreen.ConversationScreen resumed = Assert.IsType<NoNotificationConversationScreen>(game.Top);
                // The resumed screen is a new instance whose message list is rebuilt to over 200
                // high.
                Assert.NotSame(first, resumed);
                MessageManager messages = GameFixture.Field<MessageManager>(resumed, "messages");
                Assert.True(messages.Bounds.Height > 200);
                Assert.Equal(stored, game.Db.GetMessagesForDay("0305").Count);
            });
        }
    }
}
