using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace EMMA.Tests
{
    /// <summary>
    /// One desktop game for the whole run (it needs a display, e.g. Xvfb), on a thread of its
    /// own because its graphics context belongs to the thread that made it. Tests hand it work
    /// with Run and move its clock with Step.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        // The game loop's own frame: update, then draw and present.
        private static readonly MethodInfo update = typeof(Game).GetMethod("DoUpdate", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly MethodInfo draw = typeof(Game).GetMethod("DoDraw", BindingFlags.NonPublic | BindingFlags.Instance);
        // Work that other threads leave for the game's thread, such as loading a texture.
        private static readonly MethodInfo uiThreadWork = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
            .GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static);
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private TimeSpan total;

        internal Desktop.TheGame Game { get; private set; }
        internal Database Db { get { return Database.GetDB(); } }
        internal Screen FirstScreen { get; private set; }
        internal object FirstDesktopScreen { get; private set; }

        public GameFixture()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("emma-tests").FullName);
            new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
            Run(() =>
            {
                Game = new Desktop.TheGame();
                Game.RunOneFrame();
                FirstScreen = Top;
                FirstDesktopScreen = Field<object>(Game, "desktopScreen");
            });
        }

        public void Run(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// One whole frame of the game, ms milliseconds after the last one.
        /// </summary>
        internal void Step(double ms = 100)
        {
            total += TimeSpan.FromMilliseconds(ms);
            GameTime time = new GameTime(total, TimeSpan.FromMilliseconds(ms));
            update.Invoke(Game, new object[] { time });
            uiThreadWork.Invoke(null, null);
            draw.Invoke(Game, new object[] { time });
        }

        internal void StepUntil(Func<bool> condition, double ms = 250, int max = 400)
        {
            for (int i = 0; i < max && !condition(); i++)
                Step(ms);
            Assert.True(condition(), "the game never reached the expected state");
        }

        /// <summary>
        /// A new player: no save, default settings, no screen.
        /// </summary>
        internal void Fresh()
        {
            Game.ScreenManager.RemoveAllScreens();
            Game.ConversationScreen = null;
            Game.EndLongPause();
            Db.Reset();
            Configuration.CurrentLanguage = "fr";
            Configuration.Speed = Configuration.SpeedType.Normal;
            Configuration.Sound = Configuration.Music = true;
            Game.MusicManager.Change(MusicManager.Stop);
        }

        internal ConversationScreen.ConversationScreen NewConversation()
        {
            ConversationScreen.ConversationScreen screen = Game.CreateConversationScreen();
            Game.ScreenManager.AddScreen(screen, true, false);
            screen.Start();
            return screen;
        }

        /// <summary>
        /// Plays the chat as a player would until done: at each choice it taps the choice at
        /// index choice (or the last one) and then send, and it sends Majd's own lines.
        /// </summary>
        internal void Play(ConversationScreen.ConversationScreen conversation, Func<bool> done, int choice = 1)
        {
            ConversationScreen.Footer footer = Field<ConversationScreen.Footer>(conversation, "footer");
            ConversationScreen.TextMessageToSend sender = Field<ConversationScreen.TextMessageToSend>(conversation, "sender");
            for (int i = 0; i < 1000 && !done(); i++)
            {
                ConversationScreen.FooterChoices panel = Field<ConversationScreen.FooterChoices>(footer, "active");
                if (Top == conversation && conversation.Story.State == StoryState.Waiting && panel.IsFullyOpen)
                {
                    List<GameElement> choices = Field<List<GameElement>>(panel, "children");
                    Tap(choices[Math.Min(choice, choices.Count - 1)].Bounds);
                    Tap(SendButton(conversation));
                }
                else if (Top == conversation && sender.HasText)
                {
                    Tap(SendButton(conversation));
                }
                Step(250);
            }
            Assert.True(done(), "the story never reached the expected point");
        }

        internal static Rectangle SendButton(ConversationScreen.ConversationScreen conversation)
        {
            return Field<PictureGameElement>(Field<ConversationScreen.TextMessageToSend>(conversation, "sender"), "sendButton").Bounds;
        }

        internal List<string> Stored(string day)
        {
            return Db.GetMessagesForDay(day).Select(message => message["Content"]).ToList();
        }

        internal Screen Top { get { return Screens.LastOrDefault(); } }

        internal List<Screen> Screens { get { return Field<List<Screen>>(Game.ScreenManager, "screens"); } }

        /// <summary>
        /// One frame's input for the top screen: a gesture at a point of the phone, put into the
        /// game's own touch manager among that frame's gestures.
        /// </summary>
        internal void Gesture(GestureType type, Point at, Vector2 delta = default)
        {
            TouchManager touch = Game.ScreenManager.TouchManager;
            touch.ConsumeGestures();
            touch.Gestures().Add(new GestureSample(type, TimeSpan.Zero, at.ToVector2(), Vector2.Zero, delta, Vector2.Zero));
            Top.HandleInputs(new GameTime(), touch);
        }

        internal void Tap(Point point)
        {
            Gesture(GestureType.Tap, point);
        }

        internal void Tap(Rectangle bounds)
        {
            Tap(bounds.Center);
        }

        internal static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        internal static object Call(object owner, string name, params object[] arguments)
        {
            MethodInfo method = owner.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .First(m => m.Name == name && m.GetParameters().Length == arguments.Length);
            return method.Invoke(owner, arguments);
        }

        public void Dispose()
        {
            work.CompleteAdding();
        }
    }

    [CollectionDefinition("game", DisableParallelization = true)]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
