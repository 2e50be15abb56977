/*
 * Follows a LongPauseScreen each frame. Initialize builds centred date and time texts from the
 * phone screen's Time. Update rewrites both texts and copies the phone screen's Alpha onto them,
 * and the sprite-batch Draw overload paints black at that alpha with the texts on top. The
 * parameterless Draw, the input and content hooks do nothing, so the overload taking a SpriteBatch
 * does all the drawing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace EMMA.Desktop
{
	/// <summary>
	/// The desktop view of a long pause: the date and time over black, following the phone
	/// screen's clock and alpha.
	/// </summary>
	class LongPauseDesktopScreen : Screen, DesktopScreen
	{
		LongPauseScreen phoneScreen;
		TextGameElement dateText, timeText;
		Rectangle view;

		public LongPauseDesktopScreen (LongPauseScreen phoneScreen)
		{
			this.phoneScreen = phoneScreen;
		}

		public override void Initialize (EMMA.ScreenManager screenManager)
		{
			base.Initialize (screenManager);
			// The texts are centred by their (0.5) origin, with the date 100 pixels above the
			// viewport centre and the time at the centre.
			this.view = (Manager.Game as TheGame).GraphicsDevice.Viewport.Bounds;
			this.dateText = new TextGameElement (Manager.Game,
				Utils.DateString (phoneScreen.Time).ToUpper (),
				view.Center - new Point (0, 100), Color.White, new Vector2 (0.5f));
			this.dateText.Initialize ();
			this.timeText = new TextGameElement (Manager.Game,
				Utils.TimeString (phoneScreen.Time),
				view.Center, Color.White, new Vector2 (0.5f));
			this.timeText.Initialize ();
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

		public override void Draw (GameTime gameTime)
		{
		}

		public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			// Black at the phone screen's alpha fades in and out together with the texts.
			spriteBatch.Draw (Configuration.PlainColor, view, Color.Black * phoneScreen.Alpha);
			this.dateText.Draw (gameTime, spriteBatch);
			this.timeText.Draw (gameTime, spriteBatch);
		}

		public override void Update (GameTime gameTime)
		{
			// Both texts are rebuilt every frame because the phone screen's animation keeps moving
			// Time.
			dateText.ChangeText (Utils.DateString (phoneScreen.Time).ToUpper ());
			dateText.Alpha = phoneScreen.Alpha;
			timeText.ChangeText (Utils.TimeString (phoneScreen.Time));
			timeText.Alpha = phoneScreen.Alpha;
		}
	}
}
