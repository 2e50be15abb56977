/*
 * Abstract MonoGame game whose subclasses supply vibration, the store page and analytics. The
 * constructor scales every configured font size, and the ToRatio_ helper, from a 1080-pixel-tall
 * design to the preferred back-buffer height. base.Initialize then runs LoadContent, which reads
 * the saved settings and loads fonts for the chosen size, before the screen manager is created
 * with the splash screen. Actions queued from outside the update loop, such as returning to the
 * foreground, run at the start of the next Update. Reset reloads content and rebuilds the
 * conversation screen, as RestartFrom does after rewinding the story.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace EMMA
{
    abstract class TheGame : Game
    {
        internal IDictionary<string, SpriteFont> Fonts;

        public abstract void Vibrate(bool sound = false);
        public abstract void OpenStorePage();
        public abstract void LogAnalyticsEvent(string eventName, string statName, string statValue);

        public virtual bool CanVibrate
        {
            get
            {
                return true;
            }
        }

        protected GraphicsDeviceManager graphics;
        /// <summary>
        /// Preferred back-buffer height read in the constructor; all size scaling and the font
        /// variant choice use it, not the live viewport.
        /// </summary>
        int backBufferHeight;
        protected Rectangle viewport;

        internal SpriteFont MainFont
        {
            get
            {
                // Null until LoadContent has run, and again between Reset clearing the fonts and
                // reloading them.
                if (!Fonts.ContainsKey("Regular"))
                {
                    return null; 
                }

                return Fonts["Regular"];
            }
        }

        internal ScreenManager ScreenManager;
        internal ConversationScreen.ConversationScreen ConversationScreen;

        public Rectangle Viewport
        {
            get
            {
                return viewport;
            }
        }

        Queue<Action> actionQueue;

        MusicManager musicManager;

        /// <summary>
        /// Static, and null until Initialize sets it.
        /// </summary>
        public static IAchievementManager AchievementManager;

        public MusicManager MusicManager
        {
            get
            {
                return musicManager;
            }
        }

        public TheGame()
        {
            actionQueue = new Queue<Action>();

            musicManager = new MusicManager(this);

            Fonts = new Dictionary<string, SpriteFont>();
            
            graphics = new GraphicsDeviceManager(this) { PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8 };
            Content.RootDirectory = "Content";

            graphics.SupportedOrientations = DisplayOrientation.Portrait;
            graphics.IsFullScreen = true;

            TouchPanel.EnabledGestures = GestureType.Tap | GestureType.Flick | GestureType.FreeDrag | GestureType.Pinch | GestureType.PinchComplete;

            backBufferHeight = graphics.PreferredBackBufferHeight;

            // The keys are copied into lists first, so neither loop enumerates a dictionary it is
            // writing to. Each size is scaled from a 1080-pixel design height, so at 720 pixels a
            // 60 becomes 40.
            foreach(Configuration.FontSizes fontSize in new List<Configuration.FontSizes>(Configuration.Fonts.Keys)) {
                foreach(string fontName in new List<string>(Configuration.Fonts[fontSize].Keys)) {
                    Configuration.Fonts[fontSize][fontName] = (backBufferHeight * Configuration.Fonts[fontSize][fontName] / 1080);
                }
            }

            // Applies the same scaling to any value; for example, 100 at a 540-pixel height gives
            // 50.
            Configuration.ToRatio_ = x => backBufferHeight * x / 1080;
        }

        protected virtual Rectangle getViewport()
        {
            return new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
        }

        public virtual void EnableLandscape()
        {
            graphics.SupportedOrientations = DisplayOrientation.Portrait | DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight;
            graphics.ApplyChanges();
        }

        public virtual void DisableLandscape()
        {
            graphics.SupportedOrientations = DisplayOrientation.Portrait;
            graphics.ApplyChanges();
        }

        /// <summary>
        /// A stored save resumes the conversation; without one, the intro is shown.
        /// </summary>
        public Screen IntroOrConversationScreen()
        {
            if (Database.GetDB().GetCurrentSave() != null)
            {
                return CreateConversationScreen();
            }
            else
            {
                return new IntroScreen.IntroScreen();
            }
        }

        /// <summary>
        /// Also stores the screen in ConversationScreen, where Choose, RestartFrom and Reset reach
        /// it.
        /// </summary>
        public virtual ConversationScreen.ConversationScreen CreateConversationScreen()
        {
            ConversationScreen = new ConversationScreen.NoNotificationConversationScreen();
            return ConversationScreen;
        }

        /// <summary>
        /// base.Initialize calls LoadContent, so settings and fonts are loaded before the viewport
        /// and the screen manager exist.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            viewport = getViewport();

            ScreenManager = newScreenManager();
            Components.Add(ScreenManager);
            ScreenManager.Initialize();
            ScreenManager.AddScreen(new SplashScreen.SplashScreen(this), true, true);

            AchievementManager = new Desktop.SteamAchievementManager();
        }

        protected virtual ScreenManager newScreenManager()
        {
            return new ScreenManager(this);
        }

        /// <summary>
        /// Each setting is read from the database. Only a missing key is caught, and then the
        /// current default is written back; a stored value that fails int or bool parsing is not
        /// caught.
        /// </summary>
        protected override void LoadContent()
        {
            Database db = Database.GetDB();
            try
            {
                Configuration.CurrentLanguage = db.GetConfiguration("current-language");
            }
            catch (KeyNotFoundException)
            {
                db.SetConfiguration("current-language", Configuration.CurrentLanguage);
            }

            try
            {
                Configuration.Time = (Configuration.SpeedType)int.Parse(db.GetConfiguration("current-time"));
            }
            catch (KeyNotFoundException)
            {
                db.SetConfiguration("current-time", ((int)Configuration.Time).ToString());
            }

            try
            {
                Configuration.Speed = (Configuration.SpeedType)int.Parse(db.GetConfiguration("current-speed"));
            }
            catch (KeyNotFoundException)
            {
                db.SetConfiguration("current-speed", ((int)Configuration.Speed).ToString());
            }

            try
            {
                Configuration.FontSize = (Configuration.FontSizes)int.Parse(db.GetConfiguration("current-font-size"));
            }
            catch (KeyNotFoundException)
            {
                db.SetConfiguration("current-font-size", ((int)Configuration.FontSize).ToString());
            }

            try
            {
                Configuration.Sound = bool.Parse(db.GetConfiguration("sound-on-off"));
            }
            catch (KeyNotFoundException)
            {
                db.SetConfiguration("sound-on-off", Configuration.Sound.ToString());
            }

            try
            {
                Configuration.Music = bool.Parse(db.GetConfiguration("music-on-off"));
            }
            catch (KeyNotFoundException)
            {
                db.SetConfiguration("music-on-off", Configuration.Music.ToString());
            }

            try
            {
                Configuration.Vibration = bool.Parse(db.GetConfiguration("vibration-on-off"));
            }
            catch (KeyNotFoundException)
            {
                db.SetConfiguration("vibration-on-off", Configuration.Vibration.ToString());
            }

            Configuration.PlainColor = Content.Load<Texture2D>("1x1");
            Configuration.MessageMasks = new Texture2D[] { Content.Load<Texture2D>("masks/corner3"), Content.Load<Texture2D>("masks/corner25") };

            // The sprite font base size is 44. On screens at most 0.6 of 1080 pixels tall (about
            // 648), Small halves it and picks the Half- fonts; on taller screens, Large doubles it
            // and picks Twice-. So Large at 600 pixels stays at 44 with the plain fonts, while
            // Large at 1080 loads fonts/Twice-Main-font.
            string halfOrTwice = "";
            Configuration.SpriteFontSize = 44;
            if (backBufferHeight / 1080f <= 0.6f)
            {
                if(Configuration.FontSize == Configuration.FontSizes.Small)
                {
                    Configuration.SpriteFontSize /= 2;
                    halfOrTwice = "Half-";
                }
            }
            else if (Configuration.FontSize == Configuration.FontSizes.Large)
            {
                Configuration.SpriteFontSize *= 2;
                halfOrTwice = "Twice-";
            }

            Fonts.Add("Regular", Content.Load<SpriteFont>(string.Format("fonts/{0}Main-font", halfOrTwice)));
            Fonts.Add("End"    , Content.Load<SpriteFont>(string.Format("fonts/{0}End-font", halfOrTwice)));
            Fonts.Add("Credits", Content.Load<SpriteFont>(string.Format("fonts/{0}Credits-font", halfOrTwice)));
            Fonts.Add("Credits-Bold", Content.Load<SpriteFont>(string.Format("fonts/{0}Credits-font-Bold", halfOrTwice)));

            // Loads the 20 map tile slices, indices 0 to 19, so later loads of the same names come
            // from the content manager's cache.
            for (int i = 0; i < 20; i++)
            {
                Content.Load<Texture2D>(string.Format("map/tiles/slice{0}", Utils.PadTimeComponent(i)));
            }
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();
            Configuration.PlainColor.Dispose();
        }

        public void Choose()
        {
            if (ConversationScreen != null)
            {
                ConversationScreen.Choose();
            }

        }

        /// <summary>
        /// The new language is saved first, then every open screen is told to update.
        /// </summary>
        public virtual void ChangeLanguage(string newLanguage)
        {
            Configuration.CurrentLanguage = newLanguage;

            Database.GetDB().SetConfiguration("current-language", Configuration.CurrentLanguage);

            this.ScreenManager.ForEachScreen(screen => screen.UpdateLanguage());

        }

        public void ChangeConfiguration(string key, string value)
        {
            Database.GetDB().SetConfiguration(key, value);
        }
        /// <summary>
        /// Stops the music and resets the database. Screens are removed only when a conversation
        /// screen exists; the intro or conversation is then chosen again from the reset database.
        /// </summary>
        public virtual void RestartStory()
        {
            musicManager.HardStop();

            Database.GetDB().Reset();

            if (ConversationScreen != null)
            {
                ScreenManager.RemoveAllScreens();
                ConversationScreen = null;
            }

            ScreenManager.ResetSpriteBatch();

            ScreenManager.AddScreen(IntroOrConversationScreen(), true, false);
        }
        /// <summary>
        /// Removes every screen and reloads content, which re-reads the settings and picks fonts
        /// for the current size, before a fresh conversation screen is added and started.
        /// </summary>
        public void Reset()
        {

            this.ScreenManager.ForEachScreen(screen =>
                this.ScreenManager.RemoveScreen(screen));
            
            // Must come before LoadContent, which adds the fonts with Dictionary.Add, and that
            // throws on a key already present.
            Fonts.Clear();


            LoadContent();
            
            this.ScreenManager.AddScreen(CreateConversationScreen(), true, false);
            this.ConversationScreen.Start();
        }

        /// <summary>
        /// Does nothing when no save exists at the location. Otherwise the current conversation's
        /// story is rewound to that save and the game is reset, so ConversationScreen must be set.
        /// </summary>
        public void RestartFrom(short locationID)
        {
            Save? save = Database.GetDB().GetFirstSaveAtLocation(locationID);
            if(save != null)
            {
                ConversationScreen.Story.RestartFromPoint(locationID, (Save)save);

                Reset();   
            }
        }

        public void QueueAction(Action action)
        {
            actionQueue.Enqueue(action);
        }

        public virtual void ToBackground()
        {
            musicManager.HardStop();

            if(ScreenManager != null)
            {
                ScreenManager.ToBackground();
            }
        }

        /// <summary>
        /// Unlike ToBackground, which acts at once, the screen manager's return to the foreground
        /// is deferred to the next Update.
        /// </summary>
        public virtual void ToForeground()
        {
            if (ScreenManager != null)
            {
                QueueAction(ScreenManager.ToForeground);
            }
        }

        /// <summary>
        /// The queue is emptied before components update; an action that queues another runs it in
        /// the same pass.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            while (actionQueue.Count > 0)
            {
                actionQueue.Dequeue().Invoke();
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Does nothing when sound is off; the effect is loaded by name through Content on each
        /// call, which returns the cached asset after the first load.
        /// </summary>
        public void PlaySound(string sfx)
        {
            if (Configuration.Sound)
            {
                SoundEffect soundEffect = Content.Load<SoundEffect>(string.Format("sfx/{0}", sfx));
                soundEffect.Play();
            }
        }

        public void PlayValidationSound()
        {
            PlaySound("snd__UI_validate_merged");
        }

        public int UpdateMusic(int id)
        {
            return musicManager.Change(id);
        }
    }
}
