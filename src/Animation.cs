using System;
using Microsoft.Xna.Framework;

namespace EMMA
{
    /// <summary>
    /// Drives an interpolator from the game loop, after an optional delay in milliseconds, and
    /// calls back with each value; the last call has isDone set. It registers itself as a game
    /// component, so it runs without being stored, and removes itself when done or cancelled.
    /// </summary>
    class Animation : GameComponent
    {
        private Action<float, bool> callback;
        private Interpolator interpolator;
        private float delay;
        private bool cancelled;

        public Animation(Game game, Action<float, bool> callback, Interpolator interpolator, float delay = 0) : base(game)
        {
            this.callback = callback;
            this.interpolator = interpolator;
            this.delay = delay;
            game.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            if (cancelled)
                return;
            if (delay > 0)
            {
                delay -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                return;
            }
            interpolator.Update(gameTime);
            bool isDone = interpolator.IsDone;
            if (isDone)
                Cancel();
            callback(interpolator.Value, isDone);
        }

        public void Cancel()
        {
            cancelled = true;
            Game.Components.Remove(this);
        }
    }

    /// <summary>
    /// Goes from one value to another over a duration in milliseconds, shaped by Ease.
    /// </summary>
    abstract class Interpolator
    {
        /// <summary>
        /// Used when no duration is given.
        /// </summary>
        public const float DefaultDuration = 400;

        private float from, to, duration, elapsed;

        protected Interpolator(float from, float to, float duration)
        {
            this.from = from;
            this.to = to;
            this.duration = duration > 0 ? duration : DefaultDuration;
        }

        public bool IsDone { get { return elapsed >= duration; } }

        public float Value { get { return from + (to - from) * Ease(Math.Min(elapsed / duration, 1f)); } }

        public void Update(GameTime gameTime)
        {
            elapsed += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
        }

        protected abstract float Ease(float t);
    }

    class LinearInterpolator : Interpolator
    {
        public LinearInterpolator(float from, float to, float duration = 0) : base(from, to, duration) { }

        protected override float Ease(float t) { return t; }
    }

    class CubicOutInterpolator : Interpolator
    {
        public CubicOutInterpolator(float from, float to, float duration = 0) : base(from, to, duration) { }

        protected override float Ease(float t) { return 1 - (1 - t) * (1 - t) * (1 - t); }
    }

    class QuarticInInterpolator : Interpolator
    {
        public QuarticInInterpolator(float from, float to, float duration) : base(from, to, duration) { }

        protected override float Ease(float t) { return t * t * t * t; }
    }
}
