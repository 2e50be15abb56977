/*
 * Runs the game's intro: two scripted chat conversations, each followed by a credits panel, then a
 * title screen that hands over to the conversation screen. LoadContent starts the chain with
 * nextStep, which moves idx through the steps table. Update feeds the story into the message list
 * and, once the story ends, waits 2000 before calling nextStep again. Animation callbacks in
 * fadeToInter and inter fade content out and in, then call back into the chain; the fade field
 * acts as a lock, since nextStep does nothing while a fade runs. A first press reveals a pulsing
 * skip hint, and a second press while it is armed jumps to the title.
 */
#region Using Statements

using EMMA.ConversationScreen;
using EMMA.SplashScreen;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;
using System.Runtime.CompilerServices;

using Color = Microsoft.Xna.Framework.Color;
using Thread = System.Threading.Thread;

#endregion

namespace EMMA.IntroScreen
{
    class IntroScreen : Screen
    {
        #region Members
        /// <summary>
        /// Gradient[0] fills the whole viewport until the handoff; Gradient[1] tints the
        /// shader-built gradient texture that is drawn during the conversation steps.
        /// </summary>
        public static Color[] Gradient = new Color[] { new Color(116, 56, 60), new Color(114, 70, 90) };
        private StoryManager story;
        private MessageManager messages;
        private FakeFooter footer;
        private GameElementContainer container;
        private GameElement skip;
        /// <summary>
        /// True while the skip hint is pulsing, and from the title screen onward; together with
        /// canSkipToNext it decides what a press does.
        /// </summary>
        private Boolean canSkip;
        private SkipButton skipButton;
        /// <summary>
        /// Raised by the loading thread once the next screen and its skip button exist; only then
        /// can a press leave the title screen.
        /// </summary>
        private Boolean canSkipToNext;
        private Texture2D gradientTexture;
        private Color clearColor;
        
        /// <summary>
        /// Milliseconds left before the next step once the story has ended; NaN means no countdown
        /// is running.
        /// </summary>
        private double nextIn;

        /// <summary>
        /// Current screen transition. While it is non-null nextStep returns at once, so callbacks
        /// clear it before calling nextStep.
        /// </summary>
        private Animation fade;
        /// <summary>
        /// Pulse animation of the skip hint; it is cancelled when a skip happens or the title
        /// appears.
        /// </summary>
        Animation skipFade;
        
        /// <summary>
        /// Conversation steps in play order, each holding a part number that picks the ink file to
        /// load and a timestamp handed to MessageManager.
        /// </summary>
        private static Pair<Int16,DateTime>[] steps = new Pair<Int16,DateTime>[] {
            new Pair<Int16,DateTime>(1, new DateTime(2015, 09, 30, 10, 32, 01)),
            new Pair<Int16,DateTime>(2, new DateTime(2015, 10, 01, 11, 27, 01))
        };
        private ConversationScreen.ConversationScreen nextScreen;

        /// <summary>
        /// Index into steps. It starts at -1 so the first nextStep lands on 0, and any value at or
        /// past steps.Length means the conversations are over.
        /// </summary>
        private Int16 idx;
        #endregion

        #region Initialisation
        public IntroScreen()
            : base()
        {
            this.canSkip = false;
            this.idx = -1;
            footer = new FakeFooter();
            nextIn = Double.NaN;
            this.clearColor = Gradient[0];
            this.canSkipToNext = false;
        }

        public override void LoadContent()
        {
            // Setup runs only while no story exists.
            if(this.story == null)
            {
                story = new StoryManager(this.Manager.Game);
                
                // Skip button
                String skipText = Constants.Get("intro-skip-desktop");
                // The skip hint is centered horizontally near the top and starts invisible; a
                // first press fades it in.
                skip = new TextGameElement(
                    Manager.Game,
                    skipText,
                    new Point(Manager.Viewport.Width / 2, Configuration.ToRatio(30)),
                    Color.White,
                    new Vector2(0.5f, 0f),
                    Configuration.ToRatio(35)
                );
                skip.Initialize();
                skip.Alpha = 0f;

				// load pictures before so that it wont be loaded by the background thread, thus making the tablet stay black
				Manager.Game.Content.Load<Texture2D>("intro/EvneVel");
				Manager.Game.Content.Load<Texture2D>("intro/Logo_FIGS");
				Manager.Game.Content.Load<Texture2D>("intro/arte_logo");
                // Starts the first conversation step.
                nextStep();
            }
        }

        /// <summary>
        /// Bakes the background gradient once into a viewport-sized render target by drawing one
        /// plain quad through the credits shader. It then restores the default render target so
        /// later drawing reaches the screen. Update calls it on its first frame, when
        /// gradientTexture is still null.
        /// </summary>
        private void createGradientTexture()
        {
            Effect creditsShader = Utils.LoadEffect(
                Manager.Game.Content,
                "shaders/credits"
            );
            
            SpriteBatch spriteBatch = new SpriteBatch(Manager.GraphicsDevice);
            gradientTexture = new RenderTarget2D(
                Manager.Game.GraphicsDevice,
                Manager.Viewport.Width,
                Manager.Viewport.Height
            );

            creditsShader = Utils.SetEffectParameter(
                creditsShader,
                "TextureSize", gradientTexture.Bounds.Size.ToVector2()
            );
            creditsShader = Utils.SetEffectParameter(
                creditsShader,
                "GlobalAlpha",
                1f
            );
            
            //  SETUP SHADER PARTS
            Manager.GraphicsDevice.SetRenderTarget(gradientTexture as RenderTarget2D);
            Manager.GraphicsDevice.Clear(Color.Transparent);
            spriteBatch.Begin(
                SpriteSortMode.Immediate,
                BlendState.AlphaBlend,
                null, null, null,
                creditsShader
            );
            
            // The limits are set after Begin but before the single Draw that uses them; with a
            // height of 800 they are (0, 800) and (800, 800).
            creditsShader = Utils.SetEffectParameter(
                creditsShader,
                "TopLimits",
                new Vector2(0, gradientTexture.Height)
            );
            creditsShader = Utils.SetEffectParameter(
                creditsShader,
                "BottomLimits",
                new Vector2(gradientTexture.Height, gradientTexture.Height)
            );
            
            spriteBatch.Draw(Configuration.PlainColor, gradientTexture.Bounds, Color.White);
            
            spriteBatch.End();
            Manager.GraphicsDevice.SetRenderTargets();
            // Only the temporary SpriteBatch is disposed; the render target stays in
            // gradientTexture for Draw.
            spriteBatch.Dispose();
        }

        /// <summary>
        /// Shows credits panel id after a conversation. It disposes the message list and lays the
        /// panel out on a fresh, invisible container. It then fades the panel in and chains a
        /// fade-out, whose end clears fade and calls nextStep for the next conversation or the
        /// title.
        /// </summary>
        private void inter(Int16 id)
        {
            messages.Dispose();
            messages = null;
            container = new GameElementContainer(Manager.Game, Manager.Viewport);
            container.Initialize();
            container.Alpha = 0f;
            // fWidth is the horizontal center and fHeight a quarter of the height. For panel 0 on
            // an 800-high viewport the heading sits at y 100 and the three logos at 300, 500 and
            // 700, the middles of each quarter.
            int fWidth = container.Bounds.Width / 2;
            int fHeight = container.Bounds.Height / 4;
            Point pictureSize = new Point(fWidth, -1);
            Vector2 pictureOrigin = new Vector2(0.5f, 0.5f);
            if (id == 0)
            {
                container.Add(new TextGameElement(
                    Manager.Game,
                    Constants.Get("intro-by").ToUpper(),
                    new Point(fWidth, fHeight / 2),
                    Color.White,
                    pictureOrigin,
                    Configuration.ToRatio(45)
                ));
                container.Add(new PictureGameElement(Manager.Game, "intro/EvneVel", new Point(fWidth, fHeight + fHeight / 2), new Point(Configuration.ToRatio(363), -1), pictureOrigin));
                container.Add(new PictureGameElement(Manager.Game, "intro/Logo_FIGS", new Point(fWidth, fHeight * 2 + fHeight / 2), new Point(Configuration.ToRatio(384), -1), pictureOrigin));
                container.Add(new PictureGameElement(Manager.Game, "intro/arte_logo", new Point(fWidth, fHeight * 3 + fHeight / 2), new Point(Configuration.ToRatio(480), -1), pictureOrigin));
            }
            else if (id == 1)
            {
                // Panel 1 widens the column to three quarters of the width. Its text starts at
                // (width - column) / 2 so the column is centered, for example at 150 on a
                // 1200-wide viewport.
                pictureSize.X = (int)(pictureSize.X * 1.5f);
                // TITLE
                container.Add(new CenteredWrappedTextGameElement(
                    Manager.Game,
                    Constants.Get("intro-distribution").ToUpper(),
                    new Point((container.Bounds.Width - pictureSize.X) / 2, (int)(container.Bounds.Height * 0.21f)),
                    pictureSize.X,
                    Color.White,
                    new Vector2(0f, 0.5f)
                ));
                container.Add(new PictureGameElement(Manager.Game, "intro/Logo_Obnotra", new Point(fWidth, (int)(container.Bounds.Height * 0.29f)), pictureSize, pictureOrigin));
                container.Add(new CenteredWrappedTextGameElement(
                    Manager.Game,
                    Constants.Get("intro-cnc").ToUpper(),
                    new Point((container.Bounds.Width - pictureSize.X) / 2, (int)(container.Bounds.Height * 0.55f)),
                    pictureSize.X,
                    Color.White,
                    new Vector2(0f, 0.5f)
                ));

                // CNC
                container.Add(new PictureGameElement(Manager.Game, "intro/CNC", new Point(fWidth, (int)(container.Bounds.Height * 0.65f)), pictureSize, pictureOrigin));
                // Loads the title picture now, ahead of its use in fadeToInter.
                Manager.Game.Content.Load<Texture2D>("intro/ecran_titre");
            }

            fade = new Animation(this.Manager.Game,
                (Single value, Boolean isDone) =>
                {
                    container.Alpha = value;

                    if (isDone)
                    {
                        fade = new Animation(this.Manager.Game,
                            (Single _value, Boolean _isDone) =>
                            {
                                container.Alpha = _value;

                                if (_isDone)
                                {
                                    fade = null;
                                    nextStep();
                                }
                            },
                            new LinearInterpolator(1f, 0f, 1000f),
                            3000f
                        );
                    }
                },
                new LinearInterpolator(0, 1f, 1000),
                0
            );
        }

        /// <summary>
        /// Moves on from a finished conversation. While a story is loaded, it disposes it, fades
        /// the messages out and passes the same id to inter. With no story left, it builds the
        /// title screen: a full-screen picture, a language-specific text overlay, a fade-in and a
        /// slow zoom.
        /// </summary>
        private void fadeToInter(Int16 id)
        {
            if (this.story != null)
            {
                clearStory();
                fade = new Animation(this.Manager.Game,
                    (Single value, Boolean isDone) =>
                    {
                        messages.Alpha = value;

                        if (isDone)
                        {
                            fade = null;
                            inter(id);
                        }
                    },
                    new LinearInterpolator(1f, 0f, 1000f),
                    0
                );
                return;
            }
            // Disposes whatever was shown before, a credits panel or the message list.
            if (container != null)
                container.Dispose();
            // The title comes after every step, so a press now hands over instead of skipping.
            if (this.idx < steps.Length)
                this.idx = (Int16)steps.Length;

            container = new GameElementContainer(Manager.Game, Manager.Viewport);
            container.Initialize();

            // PICTURE
            container.Add(new SelfiePictureGameElement(
                this.Manager.Game,
                "intro/ecran_titre",
                container.Bounds.Center,
                container.Bounds.Size,
                new Vector2(0.5f)
            ));
            // Languages without their own overlay fall back to the English one.
            switch (Configuration.CurrentLanguage)
            {
                case "fr":
                    container.Add(new PictureGameElement(Manager.Game, "intro/titleScreen_texte_fr", container.Bounds.Center, container.Bounds.Size, new Vector2(0.5f))); break;
                case "es":
                    container.Add(new PictureGameElement(Manager.Game, "intro/titleScreen_texte_es", container.Bounds.Center, container.Bounds.Size, new Vector2(0.5f))); break;
                case "de":
                    container.Add(new PictureGameElement(Manager.Game, "intro/titleScreen_texte_de", container.Bounds.Center, container.Bounds.Size, new Vector2(0.5f))); break;
                case "it":
                    container.Add(new PictureGameElement(Manager.Game, "intro/titleScreen_texte_it", container.Bounds.Center, container.Bounds.Size, new Vector2(0.5f))); break;
                default:
                    container.Add(new PictureGameElement(Manager.Game, "intro/titleScreen_texte_en", container.Bounds.Center, container.Bounds.Size, new Vector2(0.5f))); break;
            }
            container.Alpha = 0;

            fade = new Animation(this.Manager.Game,
                (Single value, Boolean isDone) =>
                {
                    container.Alpha = value;
                    if (isDone)
                    {
                        fade = null;
                    }
                },
                new LinearInterpolator(0f, 1f, 1000f), 0
            );
            // Scales the first element, the background picture, from its full size up to 1.1 times
            // it.
            Animation pulse = new Animation(this.Manager.Game,
                (Single value, Boolean isDone) =>
                {
                    container.Get(0).Resize((container.Bounds.Size.ToVector2() * new Vector2(value)).ToPoint());
                },
                new LinearInterpolator(1f, 1.1f, 7500f), 0
            );

            if(this.skipFade != null)
            {
                this.skipFade.Cancel();
                this.skipFade = null;
            }

            // The next screen is created here but initialized and loaded on a background thread;
            // canSkipToNext is raised only when that work is done.
            this.nextScreen = (this.Manager.Game as TheGame).CreateConversationScreen();

            new Thread(() =>
            {
                nextScreen.Initialize(Manager);
                nextScreen.LoadContent();
                // Set only once initialized, so Draw on the game thread never meets a bare button.
                SkipButton button = new SkipButton(Manager.Game);
                button.Initialize();
                skipButton = button;
                canSkip = true;
                canSkipToNext = true;
            }){Priority = System.Threading.ThreadPriority.Normal}.Start();

            // Raising canSkip at once means presses made before loading ends neither pulse the
            // hint nor leave the title.
            canSkip = true;

            (this.Manager.Game as EMMA.Desktop.TheGame).DesktopTitle();
        }
        #endregion
        #region Seasons
        /// <summary>
        /// Advances to the next conversation step; a step that comes due while messages still exist
        /// first goes back one index and fades to the interlude. Trace from idx 0 with messages:
        /// idx becomes 1, is put back to 0, and fadeToInter(0) runs. That interlude ends by calling
        /// nextStep again, now with messages gone, so idx reaches 1 and part 2 loads.
        /// </summary>
        private void nextStep()
        {
            if (this.fade == null)
            {
                this.idx++;
                if (idx < steps.Length)
                {
                    if (this.messages != null)
                    {
                        idx -= 1;
                        fadeToInter(idx);
                        return;
                    }
                    // Disposes the preceding credits panel before the message list takes its place
                    // as container.
                    if (this.container != null)
                        container.Dispose();
                    loadPart(steps[idx].Item1);
                    // Part 2 also switches the music.
                    if (steps[idx].Item1 == 2)
                    {
                        (this.Manager.Game as TheGame).UpdateMusic(MusicManager.Evolve);
                    }
                    this.messages = new MessageManager(this.Manager.Game, steps[idx].Item2);
                    this.messages.Initialize();
                    this.container = messages;
                    return;
                }
                // Past the last step, idx is moved back so fadeToInter gets the last id: 2 becomes
                // 1, which shows credits panel 1 while a story exists and the title once it is
                // gone.
                idx -= 1;
                fadeToInter(idx);
            }
        }

        /// <summary>
        /// Creates a story if needed and loads the ink script for this part and the current
        /// language. A missing file is ignored, leaving the story unloaded.
        /// </summary>
        private void loadPart(Int16 id)
        {
            if (this.story == null)
                this.story = new StoryManager(this.Manager.Game);
            try
            {
                using System.IO.StreamReader file = new System.IO.StreamReader(
                    Microsoft.Xna.Framework.TitleContainer.OpenStream(string.Format(
                        "Content/ink/intro{0}-{1}.json",
                        id,
                        Configuration.CurrentLanguage
                    ))
                );
                this.story.LoadContent(file.ReadToEnd());
                this.story.Start();
            }
            catch (System.IO.FileNotFoundException)
            {
                return;
            }
        }

        #endregion
        public override void UnloadContent()
        {
        }

        /// <summary>
        /// Dropping the story tells fadeToInter to go to the title instead of fading messages out,
        /// and stops Update from feeding or checking it.
        /// </summary>
        private void clearStory()
        {
            if (this.story != null)
            {
                this.story.Dispose();
                this.story = null;
            }
        }
        #region Update
        #region Inputs
        /// <summary>
        /// What a validation key or tap does depends on state. While conversations run and skipping
        /// is armed, it jumps to the title. On the title, once loading and fades are finished, it
        /// hands over to the next screen. With skipping not armed, it only reveals the skip hint.
        /// </summary>
        public override void HandleInputs(GameTime gameTime, TouchManager touchManager)
        {
            if((touchManager as EMMA.Desktop.TouchManagerWithMouse).ValidationKeyPress() || touchManager.IsTapped(Manager.Viewport, null, true))
            {
                if (this.canSkip || this.canSkipToNext)
                {
                    if(this.idx < steps.Length)
                    {
                        if (this.skipFade != null)
                        {
                            this.skipFade.Cancel();
                            this.skipFade = null;
                            this.skip.Alpha = 0;
                        }
                        clearStory();
                        // Any idx at or past steps.Length works: nextStep raises it to 11, moves
                        // it back to 10, and fadeToInter finds no story and builds the title. If a
                        // fade is running, nextStep does nothing, and the running fade's chain
                        // calls it later and reaches the title the same way.
                        idx = 10;
                        nextStep();
                    }
                    else if (this.canSkipToNext && this.fade == null)
                    {
                        skipButton._Dispose();
                        skipButton = null;
                        (this.Manager.Game as TheGame).UpdateMusic(MusicManager.Stop);
                        // The next screen is added, started and updated once before this screen
                        // fades out. Making clearColor transparent stops Draw from filling the
                        // viewport with Gradient[0].
                        Manager.AddScreen(nextScreen, this, false);
                        nextScreen.Start();
                        nextScreen.Update(new GameTime());
                        clearColor = Color.Transparent;

                        fade = new Animation(this.Manager.Game,
                            (Single value, Boolean isDone) =>
                            {
                                container.Alpha = value;

                                // This screen removes itself once its content is fully
                                // transparent.
                                if (isDone)
                                    Manager.RemoveScreen(this);
                            },
                            new LinearInterpolator(container.Alpha, 0f, 1000f), 0
                        );

                        (this.Manager.Game as EMMA.Desktop.TheGame).NoDesktopTitle();
                    }
                }
                else
                {
                    // Loads the title picture here too, ahead of its use in fadeToInter.
                    this.Manager.Game.Content.Load<Texture2D>("intro/ecran_titre");
                    skipPulseIn(2);
                }
            }
        }

        /// <summary>
        /// Fades the skip hint up to full alpha, then down again, and repeats this remaining more
        /// times while canSkip stays true. Each fade's length scales with the distance left at 2000
        /// per unit of alpha, so going from 0.4 to 1 takes 1200.
        /// </summary>
        private void skipPulseIn(Int16 remaining)
        {
            this.canSkip = true;
            skipFade = new Animation(this.Manager.Game,
                (Single value, Boolean isDone) =>
                {
                    skip.Alpha = value;
                    if(isDone)
                    {
                        skipPulseOut(remaining);
                    }
                },
                new LinearInterpolator(skip.Alpha, 1f, 2000f * (1 - skip.Alpha)), 0
            );
        }

        /// <summary>
        /// Fades down to 0.4 while pulses remain, otherwise to 0, and then ends skipping. Starting
        /// with remaining 2 gives three rises before the final fade; going from 1 to 0.4 takes
        /// 1200, and the last fade from 1 to 0 takes 2000.
        /// </summary>
        private void skipPulseOut(Int16 remaining)
        {
            Single target = remaining > 0 ? 0.4f : 0;

            skipFade = new Animation(this.Manager.Game,
                (Single value, Boolean isDone) =>
                {
                    skip.Alpha = value;
                    if (isDone)
                    {
                        if (remaining > 0)
                        {
                            skipPulseIn((Int16)(remaining - 1));
                            return;
                        }
                        this.canSkip = false;
                        skipFade = null;
                    }
                },
                new LinearInterpolator(skip.Alpha, target, 2000f * (skip.Alpha - target)), 0
            );
        }
        #endregion
        
        /// <summary>
        /// Each frame builds the gradient on first use, feeds the story into the message list and
        /// the fake footer, and runs the end-of-story countdown.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // logic
            if(this.gradientTexture == null)
                createGradientTexture();

            if (this.story != null)
                story.Update(gameTime, this.messages, footer);
            if (messages != null)
                messages.Update(gameTime);

            if (Double.IsNaN(nextIn))
            {
                if (this.story != null && story.ReachedTheEnd())
                {
                    // Starts a 2000 countdown. The end is checked only while no countdown runs, so
                    // it is acted on once per story.
                    nextIn = 2000;
                }
            }
            else
            {
                if (nextIn > 0)
                {
                    // Counts down by frame time, so at about 16.7 per frame roughly 120 frames
                    // pass before nextStep.
                    nextIn -= gameTime.ElapsedGameTime.TotalMilliseconds;
                    return;
                }
                // Resetting to NaN before nextStep lets the next story's end start a fresh
                // countdown.
                nextIn = Double.NaN;
                nextStep();
            }
        }
        #endregion

        /// <summary>
        /// Draws in this order: the background fill, the gradient during conversations only, the
        /// current container, the skip hint while it is visible and before the title, and the skip
        /// button once the loader thread has made it.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (this.clearColor != Color.Transparent)
                this.Manager.SpriteBatch.Draw(Configuration.PlainColor, this.Manager.Viewport, Gradient[0]);
            if(this.idx < steps.Length && this.gradientTexture != null)
                this.Manager.SpriteBatch.Draw(gradientTexture, gradientTexture.Bounds, Gradient[1]);
            this.container.Draw(gameTime, this.Manager.SpriteBatch);

            if (skip.Alpha > 0 && this.idx < steps.Length)
                skip.Draw(gameTime, this.Manager.SpriteBatch);

            if (this.skipButton != null)
                skipButton.Draw(gameTime, this.Manager.SpriteBatch);
        }

        /// <summary>
        /// Entering the screen sets its music track.
        /// </summary>
        public override void GainFocus()
        {
            base.GainFocus();
            (this.Manager.Game as TheGame).UpdateMusic(5);
        }
    }
}
