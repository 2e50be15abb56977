using Microsoft.Xna.Framework;

namespace EMMA
{
    /// <summary>
    /// One layer of the phone: the ScreenManager initializes it, updates it, draws it inside an
    /// open sprite batch and gives input to the top screen only.
    /// </summary>
    abstract class Screen
    {
        protected ScreenManager Manager { get; private set; }

        protected Screen()
        {
        }

        public virtual void Initialize(ScreenManager screenManager)
        {
            Manager = screenManager;
        }

        public abstract void LoadContent();

        public abstract void UnloadContent();

        public abstract void Update(GameTime gameTime);

        public abstract void Draw(GameTime gameTime);

        public abstract void HandleInputs(GameTime gameTime, TouchManager touchManager);

        public virtual void UpdateLanguage()
        {
        }

        public virtual void ToBackground()
        {
        }

        public virtual void ToForeground()
        {
        }

        public virtual void LoseFocus()
        {
        }

        public virtual void GainFocus()
        {
        }
    }
}
