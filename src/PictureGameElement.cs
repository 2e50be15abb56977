/*
 * Draws textures as positioned elements: a location plus an anchor decides where the bounds sit,
 * and a requested size, where -1 in a component follows the texture's aspect ratio, decides how
 * big they are. The texture is loaded by name at LoadContent unless one was given, and every
 * resize and update re-places the bounds. SelfiePictureGameElement keeps the full texture area
 * aside and, after each resize or texture change, narrows the source to a centred crop matching
 * the bounds' shape.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA
{
    /// <summary>
    /// A texture drawn at a location by an anchor (0,0 top-left, 0.5,0.5 centre, 1,1
    /// bottom-right). A size component of -1 keeps the picture's aspect ratio; no size keeps the
    /// texture's own size.
    /// </summary>
    class PictureGameElement : GameElement
    {
        protected Texture2D texture;
        protected string textureName;
        protected Rectangle source;
        /// <summary>
        /// Null means the texture's own size; kept until LoadContent because -1 components need the
        /// texture to resolve.
        /// </summary>
        protected Point? requestedSize;
        protected Vector2 anchor;
        /// <summary>
        /// Offset last given to Update, kept so a later Resize places the picture in the same
        /// shifted spot.
        /// </summary>
        private Point translation;
        private Color color;

        public Texture2D Texture { get { return texture; } }
        public Point SourceSize { get { return source.Size; } }
        public Color SetColor { set { color = value; } }
        public float Rotation { get; set; }

        public PictureGameElement(Game game, string textureName, Point position, Point? size, Vector2? anchor) : base(game)
        {
            this.textureName = textureName;
            init(position, size, anchor);
        }

        public PictureGameElement(Game game, Texture2D texture, Point position, Point? size, Vector2? anchor = null) : base(game)
        {
            this.texture = texture;
            init(position, size, anchor);
        }

        private void init(Point position, Point? size, Vector2? anchor)
        {
            location = position;
            requestedSize = size;
            this.anchor = anchor ?? Vector2.Zero;
            color = Color.White;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            if (texture == null)
                texture = Game.Content.Load<Texture2D>(textureName);
            source = texture.Bounds;
            Resize(sizeFor(requestedSize ?? new Point(-1)));
        }

        private Point sizeFor(Point size)
        {
            if (size.X < 0 && size.Y < 0)
                return source.Size;
            if (size.X < 0)
                return new Point(size.Y * source.Width / Math.Max(source.Height, 1), size.Y);
            if (size.Y < 0)
                return new Point(size.X, size.X * source.Height / Math.Max(source.Width, 1));
            return size;
        }

        public override void Resize(Point size)
        {
            base.Resize(sizeFor(size));
            place();
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            this.translation = translation;
            place();
        }

        private void place()
        {
            // Example: location (540, 1800), no translation, anchor (0.5, 1) and size 110×110 put
            // the top-left at (485, 1690).
            bounds.Location = location + translation - (anchor * bounds.Size.ToVector2()).ToPoint();
        }

        public void ChangeTexture(string textureName)
        {
            Texture2D newTexture = Game.Content.Load<Texture2D>(textureName);
            ChangeTexture(textureName, newTexture, newTexture.Bounds);
        }

        /// <summary>
        /// Bounds are left as they are, so a new texture is drawn into the old size.
        /// </summary>
        public virtual void ChangeTexture(string textureName, Texture2D texture, Rectangle source)
        {
            this.textureName = textureName;
            this.texture = texture;
            this.source = source;
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (Alpha <= 0 || texture == null)
                return;
            // Drawn around its centre, so a rotation turns the picture in place.
            spriteBatch.Draw(texture, new Rectangle(bounds.Center, bounds.Size), source, color * Alpha, Rotation,
                source.Size.ToVector2() / 2f, SpriteEffects.None, 0f);
        }
    }

    /// <summary>
    /// A picture that covers its whole size: the texture is cropped around its centre to the
    /// size's aspect ratio instead of being stretched.
    /// </summary>
    class SelfiePictureGameElement : PictureGameElement
    {
        private Rectangle fullSource;

        public SelfiePictureGameElement(Game game, string textureName, Point position, Point size, Vector2 anchor)
            : base(game, textureName, position, size, anchor) { }

        public SelfiePictureGameElement(Game game, Texture2D texture, Point position, Point size, Vector2 anchor)
            : base(game, texture, position, size, anchor) { }

        protected override void LoadContent()
        {
            // Must be set before base.LoadContent, which calls the overridden Resize and so crop.
            fullSource = (texture ?? Game.Content.Load<Texture2D>(textureName)).Bounds;
            base.LoadContent();
        }

        public override void ChangeTexture(string textureName, Texture2D texture, Rectangle source)
        {
            // Set before the base call; crop runs after it because the base overwrites source with
            // the full rectangle.
            fullSource = source;
            base.ChangeTexture(textureName, texture, source);
            crop();
        }

        public override void Resize(Point size)
        {
            base.Resize(size);
            crop();
        }

        private void crop()
        {
            // With no texture area or an empty size there is nothing to match, and the source
            // stays as it is.
            if (fullSource.Width <= 0 || bounds.Width <= 0 || bounds.Height <= 0)
                return;
            Point cropped = fullSource.Size;
            // Compares aspect ratios without dividing: a source wider than the bounds keeps full
            // height and trims width, otherwise width is kept and height trimmed. Example: 400×300
            // into 100×100 gives 300×300 at offset (50, 0).
            if (fullSource.Width * bounds.Height > fullSource.Height * bounds.Width)
                cropped.X = fullSource.Height * bounds.Width / bounds.Height;
            else
                cropped.Y = fullSource.Width * bounds.Height / bounds.Width;
            source = new Rectangle(fullSource.Location + (fullSource.Size - cropped) / new Point(2), cropped);
        }
    }
}
