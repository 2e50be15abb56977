using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA
{
    /// <summary>
    /// A group of elements placed relative to the container's location: they are updated with
    /// the container's position as translation, drawn in order, and follow its alpha.
    /// </summary>
    class GameElementContainer : GameElement
    {
        protected List<GameElement> children;

        protected GameElementContainer(Game game) : base(game)
        {
            children = new List<GameElement>();
        }

        public GameElementContainer(Game game, Rectangle bounds) : base(game, bounds)
        {
            children = new List<GameElement>();
        }

        public override float Alpha
        {
            get { return base.Alpha; }
            set
            {
                base.Alpha = value;
                foreach (GameElement child in children)
                    child.Alpha = value;
            }
        }

        /// <summary>
        /// Initializes the element if needed and takes it in at index, or last when index is out
        /// of range; it starts at the container's alpha.
        /// </summary>
        public void Add(GameElement element, int index = -1)
        {
            if (!element.IsInitialized)
                element.Initialize();
            element.Alpha *= Alpha;
            if (index < 0 || index > children.Count)
                children.Add(element);
            else
                children.Insert(index, element);
            element.Update(new GameTime(), bounds.Location);
        }

        public GameElement Get(int index)
        {
            return children[index];
        }

        public override void Update(GameTime gameTime, Point translation)
        {
            base.Update(gameTime, translation);
            foreach (GameElement child in children.ToList())
                child.Update(gameTime, bounds.Location);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            foreach (GameElement child in children.ToList())
                child.Draw(gameTime, spriteBatch);
        }
    }
}
