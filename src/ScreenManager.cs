using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA
{
    /// <summary>
    /// Stack of phone screens, bottom first. Every screen is drawn; a modal screen stops the
    /// screens under it from updating; only the top screen handles input.
    /// </summary>
    class ScreenManager : DrawableGameComponent
    {
        private List<Screen> screens;
        private HashSet<Screen> modals;

        public SpriteBatch SpriteBatch { get; private set; }
        public TouchManager TouchManager { get; private set; }

        public Rectangle Viewport
        {
            get { return (Game as TheGame).Viewport; }
        }

        public ScreenManager(Game game) : base(game)
        {
            screens = new List<Screen>();
            modals = new HashSet<Screen>();
            // Quitting counts as leaving for the background, so the screens can save.
            game.Exiting += (sender, args) => ToBackground();
        }

        protected virtual TouchManager newTouchManager()
        {
            return new TouchManager(Game);
        }

        public virtual DisplayOrientation GetDisplayOrientation()
        {
            return Game.Window.CurrentOrientation;
        }

        public override void Initialize()
        {
            if (TouchManager == null)
                TouchManager = newTouchManager();
            base.Initialize();
        }

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// Puts the screen on top. With initialize, it is initialized and loaded here; a modal
        /// screen freezes the ones under it until it is removed.
        /// </summary>
        public void AddScreen(Screen screen, bool initialize, bool modal)
        {
            screens.LastOrDefault()?.LoseFocus();
            screens.Add(screen);
            if (modal)
                modals.Add(screen);
            if (initialize)
            {
                screen.Initialize(this);
                screen.LoadContent();
            }
            screen.GainFocus();
        }

        /// <summary>
        /// Puts the screen just under another one, e.g. under a screen that fades out above it.
        /// </summary>
        public void AddScreen(Screen screen, Screen above, bool initialize)
        {
            int index = screens.IndexOf(above);
            screens.Insert(index < 0 ? screens.Count : index, screen);
            if (initialize)
            {
                screen.Initialize(this);
                screen.LoadContent();
            }
        }

        public void RemoveScreen(Screen screen)
        {
            if (screens.Remove(screen))
            {
                modals.Remove(screen);
                screen.UnloadContent();
                screens.LastOrDefault()?.GainFocus();
            }
        }

        public void RemoveAllScreens()
        {
            foreach (Screen screen in screens.ToList())
                RemoveScreen(screen);
        }

        public void ForEachScreen(Action<Screen> action)
        {
            // A copy, so that the action may add or remove screens.
            foreach (Screen screen in screens.ToList())
                action(screen);
        }

        public void ResetSpriteBatch()
        {
            SpriteBatch?.Dispose();
            SpriteBatch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// Flushes what was drawn so far and clears the stencil, so what follows is drawn above it
        /// unmasked.
        /// </summary>
        public void ResetMask()
        {
            EndSpriteBatch(SpriteBatch);
            GraphicsDevice.Clear(ClearOptions.Stencil, Color.Transparent, 0, 1);
            BeginSpriteBatch(SpriteBatch);
        }

        public void BeginSpriteBatch(SpriteBatch spriteBatch, BlendState blendState = null, bool stencilTest = false)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, blendState ?? BlendState.AlphaBlend, SamplerState.LinearClamp,
                stencilTest ? new DepthStencilState { StencilEnable = true, StencilFunction = CompareFunction.LessEqual, ReferenceStencil = 1 } : DepthStencilState.None,
                RasterizerState.CullCounterClockwise);
        }

        public void EndSpriteBatch(SpriteBatch spriteBatch)
        {
            spriteBatch.End();
        }

        public void ToBackground()
        {
            ForEachScreen(screen => screen.ToBackground());
        }

        public void ToForeground()
        {
            ForEachScreen(screen => screen.ToForeground());
        }

        public override void Update(GameTime gameTime)
        {
            TouchManager.Update(gameTime);
            Screen top = screens.LastOrDefault();
            top?.HandleInputs(gameTime, TouchManager);

            List<Screen> current = screens.ToList();
            int firstUpdated = current.FindLastIndex(screen => modals.Contains(screen));
            for (int i = Math.Max(firstUpdated, 0); i < current.Count; i++)
            {
                if (screens.Contains(current[i]))
                    current[i].Update(gameTime);
            }
            TouchManager.PostUpdate(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.Stencil, Color.Black, 0, 1);
            foreach (Screen screen in screens.ToList())
            {
                BeginSpriteBatch(SpriteBatch);
                screen.Draw(gameTime);
                EndSpriteBatch(SpriteBatch);
            }
        }
    }
}
