/*
 * Runs a long pause as three chained animations in the alphaAnimation field. First comes a 1500 ms
 * fade to black, then a 2000 ms sweep of Time from the start moment to the end moment. Last is a
 * 1500 ms fade-out, after which the screen removes itself and tells the game the pause has ended.
 * LongPauseDesktopScreen reads Time and Alpha.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace EMMA.Desktop
{
	class LongPauseScreen : Screen
	{
		Animation alphaAnimation;
		public float Alpha;

		public DateTime Time;
		long baseTicks;
		DateTime from, to;

		public LongPauseScreen (DateTime from, DateTime to)
		{
			this.Alpha = 0f;
			// Both ends are moved one second later. With baseTicks equal to from's ticks, the
			// sweep interpolates offsets from 0 to to-minus-from; one hour gives 0 to
			// 36,000,000,000 ticks over 2000 ms.
			this.from = from.AddSeconds (1);
			this.to = to.AddSeconds (1);
			this.baseTicks = this.from.Ticks;
			Time = this.from;
		}

		public override void Initialize (EMMA.ScreenManager screenManager)
		{
			base.Initialize (screenManager);
			appear ();
		}

		public override void LoadContent ()
		{
		}

		public override void UnloadContent ()
		{
		}

		public override void HandleInputs (GameTime gameTime, EMMA.TouchManager touchManager)
		{
		}

		public override void Update (GameTime gameTime)
		{
		}

		public override void Draw (GameTime gameTime)
		{
			Manager.SpriteBatch.Draw (Configuration.PlainColor, Manager.Viewport, Color.Black * Alpha);
		}

		void appear ()
		{
			alphaAnimation = new Animation (Manager.Game,
				delegate(float value, bool isDone) {
					Alpha = value;
					if (isDone) {
						animate();
					}
				},
				new LinearInterpolator (0f, 1f, 1500));
		}

		void animate ()
		{
			alphaAnimation = new Animation (Manager.Game,
				delegate(float value, bool isDone) {
					// Ticks are 100 ns units, added back onto the start moment.
					Time = new DateTime(baseTicks + (long)value);
					if (isDone) {
						disappear ();
					}
				},
				new LinearInterpolator (from.Ticks - baseTicks, to.Ticks - baseTicks, 2000));
		}

		void disappear ()
		{
			alphaAnimation = new Animation (Manager.Game,
				delegate(float value, bool isDone) {
					Alpha = value;
					if (isDone) {
						this.Manager.RemoveScreen (this);
						(Manager.Game as TheGame).EndLongPause();
					}
				},
				new LinearInterpolator (1f, 0f, 1500), 1500);
		}
	}
}
