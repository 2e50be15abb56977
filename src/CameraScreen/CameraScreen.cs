/*
 * Wraps a CameraScreenContainer as a screen. LoadContent creates and initializes the container,
 * UnloadContent disposes it, and each frame updates and draws it with the manager's sprite batch.
 * The screen removes itself when HandleInput on the container returns true.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace EMMA.CameraScreen
{
	class CameraScreen : Screen
	{
		/// <summary>
		/// This duration in milliseconds paces the camera classes: the composition fade-in, the
		/// container slide and the flash, which lasts four times as long.
		/// </summary>
		public static int SlideDuration = 166;

		CameraScreenContainer container;
		string pictureName;

		public CameraScreen (string pictureName)
		{
			this.pictureName = pictureName;
		}

		public override void LoadContent ()
		{
			this.container = new CameraScreenContainer (Manager.Game, this.pictureName);
			this.container.Initialize ();
		}

		public override void UnloadContent ()
		{
			this.container.Dispose ();
		}

		public override void Update (GameTime gameTime)
		{
			this.container.Update (gameTime);
		}

		public override void Draw (GameTime gameTime)
		{
			this.container.Draw (gameTime, this.Manager.SpriteBatch);
		}

		public override void HandleInputs (GameTime gameTime, EMMA.TouchManager touchManager)
		{
			if (this.container.HandleInput (touchManager)) {
				this.Manager.RemoveScreen (this);
			}
		}
	}
}
