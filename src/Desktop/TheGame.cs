/*
 * Hosts the shared game on the desktop. A borderless window as large as the display shows the
 * phone-sized game in its middle, over a backdrop of the last received picture and below a close
 * button at the top right. Each frame, the shared screens render into an off-screen phone target,
 * which is then drawn through stencil masks that cut its corners. A desktop screen (splash, title
 * or long pause) can sit over everything: DesktopSplash, DesktopTitle and DoLongPause set it, and
 * the matching methods start its exit or clear it. A Steam client is created in the constructor,
 * exposed through Steam and disposed in UnloadContent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Facepunch.Steamworks;
using OperatingSystem = Facepunch.Steamworks.OperatingSystem;

namespace EMMA.Desktop
{
    class TheGame : EMMA.TheGame
    {
        private const uint SteamAppId = 0;

        SpriteBatch spritebatch;
        RenderTarget2D phoneRenderTarget;
        public override bool CanVibrate { get { return false; } }
        /// <summary>
        /// The top-left corner of the phone area on the back buffer, in pixels.
        /// </summary>
        public Point PhoneLocation { get { return phoneRectangle.Location; }}
        Rectangle phoneRectangle;

        PictureGameElement closeButton;
        CenteredWrappedTextGameElement closeText;

        /// <summary>
        /// Backdrop layers, with the newest at index 0; while a transition runs, the last entry is
        /// drawn on top with backgroundAlpha. backgroundSource holds the crop rectangle for the
        /// entry at the same index.
        /// </summary>
        List<Texture2D> background = new List<Texture2D>();
        List<Rectangle> backgroundSource = new List<Rectangle>();
        float backgroundAlpha = 1;

        DepthStencilState maskStencilState, maskedStencilState;
        BlendState maskBlendState;
        AlphaTestEffect maskEffect;
        Rectangle[] maskDestinations;

        private Animation backgroundTransition;
        
        Texture2D backgroundGradient;
        Color backgroundGradientColor = Configuration.MainColor;

        private Client steam;

        internal Client Steam
        {
            get { return steam; }
        }

        public TheGame()
        {
            // A borderless window as large as the display (sized in Initialize) covers the
            // desktop like full screen, also where no window manager can make a window full screen.
            graphics.IsFullScreen = false;
            Window.IsBorderless = true;
            IsMouseVisible = true;

			// Passing --force-osx on the command line makes Steamworks treat the platform as
			// macOS, with the architecture taken from the running OS.
			if (System.Environment.GetCommandLineArgs ().Contains ("--force-osx"))
			{
                Config.ForcePlatform(OperatingSystem.Osx, Environment.Is64BitOperatingSystem ? Architecture.x64 : Architecture.x86);
            }

            // If the Steam client fails to initialize, it is disposed and the constructor throws,
            // so the game does not start without it.
            steam = new Client(SteamAppId);
            if (!steam.IsValid)
            {
                steam.Dispose();
                throw new Exception("Steam failed to initialize.");
            }
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();
            if (steam != null)
                steam.Dispose();
        }

        protected override EMMA.ScreenManager newScreenManager()
        {
            return new Desktop.ScreenManager(this);
        }

        /// <summary>
        /// The phone keeps the display's height minus ToRatio(200) and a 1080:1920 portrait ratio.
        /// With a 1080-pixel display and ToRatio(200) = 200, the height is 880 and the width is 880
        /// * 1080 / 1920 = 495.
        /// </summary>
        protected override Rectangle getViewport()
        {
            Rectangle viewport = base.getViewport();

            int height = viewport.Height - Configuration.ToRatio(200);
            viewport.Size = new Point(height * 1080 / 1920, height);

            return viewport;
        }

        protected override void Initialize()
        {
            // The back buffer is made as large as the display's current mode before the base class
            // initializes, so the borderless window fills the display.
            graphics.PreferredBackBufferWidth = graphics.GraphicsDevice.Adapter.CurrentDisplayMode.Width;
            graphics.PreferredBackBufferHeight = graphics.GraphicsDevice.Adapter.CurrentDisplayMode.Height;
            graphics.ApplyChanges();

            base.Initialize();

            // Centers the phone on the back buffer: on a 1920x1080 display with a 495x880 phone,
            // the offset is (712, 100).
            phoneRectangle = new Rectangle((GraphicsDevice.Viewport.Bounds.Size - viewport.Size) / new Point(2), viewport.Size);
            spritebatch = new SpriteBatch(GraphicsDevice);
			// The Depth24Stencil8 format gives the phone's own drawing a stencil buffer.
			phoneRenderTarget = new RenderTarget2D(GraphicsDevice, phoneRectangle.Width, phoneRectangle.Height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);

            // Mask pass: every mask pixel that passes the alpha test writes 0 into the stencil.
            maskStencilState = new DepthStencilState
            {
                StencilEnable = true,
                StencilFunction = CompareFunction.Always,
                StencilPass = StencilOperation.Replace,
                ReferenceStencil = 0,
                DepthBufferEnable = false
            };

            // Masked pass: a pixel is drawn only where 1 <= stencil, so areas still at the cleared
            // value 1 show, and corners overwritten with 0 are cut away.
            maskedStencilState = new DepthStencilState
            {
                DepthBufferEnable = false,
                StencilEnable = true,
                StencilFunction = CompareFunction.LessEqual,
                StencilPass = StencilOperation.Keep,
                ReferenceStencil = 1
            };

            // The masks change only the stencil, never the color.
            maskBlendState = new BlendState
            {
                ColorWriteChannels = ColorWriteChannels.None
            };

            // The alpha test drops transparent mask pixels, so only the mask's shape reaches the
            // stencil; the projection maps back-buffer pixel coordinates the way SpriteBatch
            // positions them.
            maskEffect = new AlphaTestEffect(GraphicsDevice)
            {
                Projection = Matrix.CreateOrthographicOffCenter(GraphicsDevice.Viewport.Bounds.Left, GraphicsDevice.Viewport.Bounds.Right, GraphicsDevice.Viewport.Bounds.Bottom, GraphicsDevice.Viewport.Bounds.Top, 0f, 1f)
            };

            // One rectangle per phone corner, in the order top-left, top-right, bottom-right,
            // bottom-left, each the size of the scaled MessageMasks[0]; the order matches
            // MaskEffects[i] in Draw.
            maskDestinations = new Rectangle[] { new Rectangle(phoneRectangle.Location, Configuration.ToRatio(Configuration.MessageMasks[0].Bounds.Size)),
                new Rectangle(phoneRectangle.Location + new Point(phoneRectangle.Width - Configuration.ToRatio(Configuration.MessageMasks[0].Bounds.Size).X, 0), Configuration.ToRatio(Configuration.MessageMasks[0].Bounds.Size)),
                new Rectangle(phoneRectangle.Location + phoneRectangle.Size - Configuration.ToRatio(Configuration.MessageMasks[0].Bounds.Size), Configuration.ToRatio(Configuration.MessageMasks[0].Bounds.Size)),
                new Rectangle(phoneRectangle.Location + new Point(0, phoneRectangle.Height - Configuration.ToRatio(Configuration.MessageMasks[0].Bounds.Size).Y), Configuration.ToRatio(Configuration.MessageMasks[0].Bounds.Size)) };

            // The gradient is rendered once into a 1920x1080 target, which Draw then stretches
            // over the screen every frame.
            backgroundGradient = new RenderTarget2D(GraphicsDevice, 1920, 1080);
            GraphicsDevice.SetRenderTarget(backgroundGradient as RenderTarget2D);
            GraphicsDevice.Clear(Color.Transparent);
            SpriteBatch innerSpriteBatch = new SpriteBatch(GraphicsDevice);

            Effect effect = Utils.LoadEffect(Content, "shaders/credits");
            effect = Utils.SetEffectParameter(effect, "TextureSize", backgroundGradient.Bounds.Size.ToVector2());
            effect = Utils.SetEffectParameter(effect, "TopLimits", new Vector2(0, 0));
            effect = Utils.SetEffectParameter(effect, "BottomLimits", new Vector2(0, 1080));

            innerSpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, effect);
            // Without the shader (it only builds on Windows) there is no gradient: the target
            // stays clear rather than becoming an opaque sheet over the backdrop.
            if (effect != null)
                innerSpriteBatch.Draw(Configuration.PlainColor, backgroundGradient.Bounds, Color.White);
            innerSpriteBatch.End();
            // Switches back to the back buffer before anything else draws.
            GraphicsDevice.SetRenderTargets();
            
            // Runs after the back buffer has its final size, because the backdrop crop is computed
            // from the viewport.
            setStuffToDefault();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            SetupCloseButton();
        }
        
        /// <summary>
        /// Rebuilds the close picture and its label and disposes any earlier ones. It runs again on
        /// a language change, so the label text and its position follow the new language.
        /// </summary>
        void SetupCloseButton()
        {
            if (closeButton != null)
                closeButton.Dispose();
            closeButton = new PictureGameElement(this, "eteindre-le-telephone", new Point(graphics.GraphicsDevice.PresentationParameters.BackBufferWidth - Configuration.ToRatio(112), Configuration.ToRatio(66)), new Point(Configuration.ToRatio(130), -1), new Vector2(1, 0));
            closeButton.Initialize();

            if (closeText != null)
                closeText.Dispose();
            // The defaults apply to languages without a case. x is counted from the back buffer's
            // right edge and passed through ToRatio, while width is passed as is; for "en", the
            // label is 150 wide at BackBufferWidth - ToRatio(152).
            int width = 200;
            int x = 182;
            switch (Configuration.CurrentLanguage.ToLower())
            {
                case "en":
                    width = 150;
                    x = 152;
                    break;
                case "de":
                    x = 157;
                    break;
                case "es":
                    x = 227;
                    break;
                case "it":
                    x = 227;
                    break;
            }
            closeText = new CenteredWrappedTextGameElement(this, Constants.Get("shutdown-phone"), new Point(graphics.GraphicsDevice.PresentationParameters.BackBufferWidth - Configuration.ToRatio(x), Configuration.ToRatio(266)), width, Color.White, new Vector2(1, 0), MainFont, Configuration.GetFontSize("close"));
            closeText.Initialize();
        }

        public override void ChangeLanguage(string newLanguage)
        {
            base.ChangeLanguage(newLanguage);
            SetupCloseButton();
        }

        /// <summary>
        /// Stores the Quick speed type and shows the last downloaded selfie as the backdrop, or
        /// clears the backdrop when there is none.
        /// </summary>
        private void setStuffToDefault()
        {
            var db = Database.GetDB();
            // Set current time
            db.SetConfiguration("current-time", ((int)Configuration.SpeedType.Quick).ToString());
            Selfie? wallpaper = db.GetLastDownloadedSelfie();
            if (wallpaper != null)
                setBackground(wallpaper.Value.Name);
            else
                releaseBackground();
        }

        /// <summary>
        /// Restarting the story also resets the speed setting and the backdrop.
        /// </summary>
        public override void RestartStory()
        {
            base.RestartStory();
            setStuffToDefault();
        }

        public override EMMA.ConversationScreen.ConversationScreen CreateConversationScreen()
        {
            var baseScreen = base.CreateConversationScreen();
            // Each picture received in a conversation becomes the new desktop backdrop.
            baseScreen.ImageReceived += (sender, name) => setBackground(name);
            return baseScreen;
        }

		public override void Vibrate(bool sound = false)
		{
		}

        public override void OpenStorePage()
  		{
  		}

        public override void LogAnalyticsEvent(string eventName, string statName, string statValue)
  		{
  		}

        /// <summary>
        /// The phone content goes to its own target first, so it can be placed and clipped on the
        /// back buffer.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.SetRenderTarget(phoneRenderTarget);
            base.Draw(gameTime);
            GraphicsDevice.SetRenderTargets();

            spritebatch.Begin();
			// The main color shows wherever no backdrop picture exists.
			GraphicsDevice.Clear(Configuration.MainColor);
            if (background.Count > 0)
            {
                for (ushort i = 0; i < background.Count; i++)
                {
                    // The oldest layer is drawn last: the newest picture at index 0 lies
                    // underneath, and the last layer, faded by backgroundAlpha, sits on top. Each
                    // layer is cropped by its backgroundSource entry.
                    spritebatch.Draw(background[i], GraphicsDevice.Viewport.Bounds, backgroundSource[i], Color.White * (i == background.Count - 1 ? backgroundAlpha : 1f));
                }
                // The gradient is drawn only over a picture, never over the plain color.
                spritebatch.Draw(backgroundGradient, GraphicsDevice.Viewport.Bounds, backgroundGradient.Bounds, backgroundGradientColor);
            }
            closeButton.Draw(gameTime, spritebatch);
            closeText.Draw(gameTime, spritebatch);
            spritebatch.End();

            // The stencil is reset to 1 everywhere, the masks then write 0 at the phone's corners,
            // and the phone is drawn only where the stencil is still 1.
            GraphicsDevice.Clear(ClearOptions.Stencil, Color.Transparent, 0, 1);
            BeginSpriteBatch(spritebatch, true);
            for (short i = 0; i < maskDestinations.Length; i++)
            {
                spritebatch.Draw(Configuration.MessageMasks[0], maskDestinations[i], Configuration.MessageMasks[0].Bounds, Color.White, 0, Vector2.Zero, Configuration.MaskEffects[i], 0);
            }
            spritebatch.End();

            BeginSpriteBatch(spritebatch, false);
			spritebatch.Draw (phoneRenderTarget, phoneRectangle, Color.White);
			spritebatch.End ();

            // The stencil is reset again so a desktop screen that draws its own masks starts with
            // 1 everywhere; the batch is handed over already begun.
            if (desktopScreen != null)
            {
                GraphicsDevice.Clear(ClearOptions.Stencil, Color.Transparent, 0, 1);
                spritebatch.Begin();
                desktopScreen.Draw(gameTime, spritebatch);
                spritebatch.End();
            }
        }

        /// <summary>
        /// Begins the batch either for the masks, which write only the stencil, or for drawing
        /// through them.
        /// </summary>
        public void BeginSpriteBatch(SpriteBatch batch, bool isMask)
        {
            // Mask batches use the alpha-test effect, while masked batches use the default sprite
            // effect.
            if (isMask)
                batch.Begin(SpriteSortMode.Deferred, maskBlendState, null, maskStencilState, null, maskEffect);
            else
                batch.Begin(SpriteSortMode.Deferred, null, null, maskedStencilState, null, null);
        }

        private MouseState mouseState;
        DesktopScreen desktopScreen;
        protected override void Update(GameTime gameTime)
        {
            // The current mouse state is read before the base update; comparing it with the
            // previous frame's state detects a button release.
            MouseState ms = Mouse.GetState();

            base.Update(gameTime);

            if (desktopScreen != null)
                desktopScreen.Update(gameTime);

            // The game exits when the left button is released over the close picture.
            if ((mouseState.LeftButton == ButtonState.Pressed && ms.LeftButton == ButtonState.Released))
            {
                if (closeButton.Bounds.Contains(ms.Position))
                {
                    Exit();
                }
            }

            mouseState = ms;
        }

        private void setBackground(String name)
        {
            // Only one transition runs at a time; a cancelled fade drops the older layers, so the
            // new picture fades in from the newest one.
            if (backgroundTransition != null)
            {
                backgroundTransition.Cancel();
                backgroundTransition = null;
                background.RemoveRange(1, background.Count - 1);
                backgroundSource.RemoveRange(1, backgroundSource.Count - 1);
            }
            Texture2D texture = Utils.GetPicture(this, name, null);
            Rectangle source = Utils.GetSourceFor(name, this);
            Rectangle viewport;
            // Crops the middle of the picture to the screen's aspect ratio. A 1000x800 picture on
            // a 1920x1080 screen gives 1000x562, offset by (0, 119).
            if (source.Width * GraphicsDevice.Viewport.Height > source.Height * GraphicsDevice.Viewport.Width)
                viewport = new Rectangle(Point.Zero, new Point(source.Height * GraphicsDevice.Viewport.Width / GraphicsDevice.Viewport.Height, source.Height));
            else
                viewport = new Rectangle(Point.Zero, new Point(source.Width, source.Width * GraphicsDevice.Viewport.Height / GraphicsDevice.Viewport.Width));
            viewport.Location = (source.Size - viewport.Size) / new Point(2);
            // The new picture goes to index 0, under any layer already shown.
            background.Insert(0, texture);
            backgroundSource.Insert(0, viewport);
            // When an older layer exists, that top layer fades from 1 to 0 over 5000 ms to reveal
            // the new picture and is removed at the end; when there is none, the new picture fades
            // in from 0 to 1.
            backgroundTransition = new Animation(this, (float value, bool isDone) => {
                backgroundAlpha = value;
                if (isDone && background.Count > 1)
                {
                    background.RemoveAt(background.Count - 1);
                    backgroundSource.RemoveAt(backgroundSource.Count - 1);
                    backgroundAlpha = 1;
                }
            }, new CubicOutInterpolator(background.Count > 1 ? 1 : 0, background.Count > 1 ? 0 : 1, 5000));
        }

        /// <summary>
        /// Cancels any running fade and replaces both lists with empty ones, so Draw shows only the
        /// main color, without the gradient.
        /// </summary>
        private void releaseBackground()
        {
            if (backgroundTransition != null)
            {
                backgroundTransition.Cancel();
                backgroundTransition = null;
            }
            background = new List<Texture2D>();
            backgroundSource = new List<Rectangle>();
        }

        /// <summary>
        /// The long pause screen joins the shared screen stack, and a desktop screen wrapping it is
        /// drawn over the desktop.
        /// </summary>
        public void DoLongPause(DateTime previousTime, DateTime time)
        {
            var longPauseScreen = new LongPauseScreen(previousTime, time);
            ScreenManager.AddScreen(longPauseScreen, true, true);
            desktopScreen = new LongPauseDesktopScreen(longPauseScreen);
            desktopScreen.Initialize(ScreenManager);
        }

        /// <summary>
        /// Only a long pause desktop screen is cleared here; a splash or title screen stays.
        /// </summary>
        public void EndLongPause()
        {
            if (desktopScreen != null && desktopScreen is LongPauseDesktopScreen)
            {
                desktopScreen.UnloadContent();
                desktopScreen = null;
            }
        }

        public void DesktopTitle()
        {
            desktopScreen = new TitleDesktopScreen();
            desktopScreen.Initialize(ScreenManager);
        }

        /// <summary>
        /// Starts the title's fade; only a title desktop screen reacts.
        /// </summary>
        public void NoDesktopTitle()
        {
            if (desktopScreen != null && desktopScreen is TitleDesktopScreen)
            {
                (desktopScreen as TitleDesktopScreen).FadeAndRemove();
            }
        }

        public void DesktopSplash()
        {
            desktopScreen = new SplashDesktopScreen();
            desktopScreen.Initialize(ScreenManager);
        }

        /// <summary>
        /// Starts the splash's exit animation, and the splash calls RemoveDesktopScreen itself when
        /// its fade ends.
        /// </summary>
        public void NoDesktopSplash()
        {
            if (desktopScreen != null)
            {
                if (desktopScreen is SplashDesktopScreen)
                {
                    (desktopScreen as SplashDesktopScreen).AnimateAndExit();
                }
            }
        }

        /// <summary>
        /// Unloads and drops the current desktop screen, whatever its type, so Update and Draw skip
        /// it from then on.
        /// </summary>
        public void RemoveDesktopScreen()
        {
            if (desktopScreen != null)
            {
                desktopScreen.UnloadContent();
                desktopScreen = null;
            }
        }
    }
}
