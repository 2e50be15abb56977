/*
 * Base for drawable on-screen elements. It keeps a logical location apart from its drawn bounds,
 * plus an alpha value and an initialized flag. Update copies location, offset by a translation,
 * into the bounds. Move and MoveBy therefore only show once Update runs, while Resize changes the
 * bounds size at once. Draw with a SpriteBatch and HandleInput are overridable hooks with empty
 * bodies.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;

namespace EMMA
{
    class GameElement : DrawableGameComponent
    {
        protected Rectangle bounds;
        private float alpha;
        protected Point location;
        protected bool initialized;

        public virtual Rectangle Bounds { get { return bounds; } }
        public virtual int Top { get { return Bounds.Top; } }
        public virtual int Right { get { return Bounds.Right; } }
        public virtual int Bottom { get { return Bounds.Bottom; } }
        public virtual int Left { get { return Bounds.Left; } }
        public virtual float Alpha { get { return alpha; } set { alpha = value; } }
        public Point Location { get { return location; } }
        public bool IsInitialized { get { return initialized; } }

        /// <summary>
        /// Elements start fully opaque and become initialized only when Initialize runs.
        /// </summary>
        public GameElement(Game game) : base(game)
        {
            alpha = 1.0f;
            initialized = false;
        }

        public GameElement(Game game, Rectangle bounds) : this(game)
        {
            this.bounds = bounds;
            location = this.bounds.Location;
        }

        public override void Initialize()
        {
            base.Initialize();
            initialized = true;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            Update(gameTime, Point.Zero);
        }

        public virtual void Update(GameTime gameTime, Point translation)
        {
            // The parameterless Update passes Point.Zero, so bounds then sit exactly at location.
            // A parent can pass its own offset instead to place children relative to itself.
            bounds.Location = location + translation;
        }

        /// <summary>
        /// Each coordinate left null keeps its current value. For example, Move(y: 10) changes only
        /// Y.
        /// </summary>
        public virtual void Move(int? x = default(int?), int? y = default(int?))
        {
            var p = new Point(location.X, location.Y);
            if (x != default(int?))
                p.X = x.Value;
            if (y != default(int?))
                p.Y = y.Value;
            location = p;
        }

        public virtual void Move(Point newLocation)
        {
            location = newLocation;
        }

        public virtual void MoveBy(Point amount)
        {
            location += amount;
        }

        public virtual void Resize(Point size)
        {
            bounds.Size = size;
        }

        public virtual void Resize(int? x = default(int?), int? y = default(int?))
        {
            var s = bounds.Size;
            if (x != default(int?))
                s.X = x.Value;
            if (y != default(int?))
                s.Y = y.Value;
            Resize(s);
        }

        public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// Unloads content before the base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            UnloadContent();
            base.Dispose(disposing);
        }

        public virtual void HandleInput(TouchManager touchManager)
        {

        }
    }
}
