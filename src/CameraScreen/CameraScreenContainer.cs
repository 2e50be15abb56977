/*
 * Holds the camera view: the composition, a shutter button and a close cross, which slide up from
 * below the viewport on load. The first button tap captures the picture: a white flash, a frozen
 * composition, the other button picture and a white frame. A later tap stores the selfie and
 * reports true, as does a tap on the cross. Draw paints black behind the children and a fading
 * white flash over them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input.Touch;

namespace EMMA.CameraScreen
{
	class CameraScreenContainer : GameElementContainer
	{
		CameraComposition composition;
		GameElement button;
		PictureGameElement cross;
		float flashAlpha;

		public CameraScreenContainer (Game game, string pictureName) : base(game)
		{
			this.flashAlpha = 0f;
			this.composition = new CameraComposition (Game, pictureName);
			this.Add (this.composition);
		}

		/// <summary>
		/// The old button is removed from children before the new one is added, so the picture
		/// follows IsSaved. With anchor (0.5, 1), the button's bottom centre sits 155 scaled units
		/// above the viewport bottom.
		/// </summary>
		void addButton ()
		{
			if (this.button != null && this.children.Contains (button)) {
				this.children.Remove (button);
			}
			this.button = new PictureGameElement (Game,
				string.Format ("pictos/{0}", (composition.IsSaved ? "photo_sendPict" : "photo_takePict")),
				new Point ((Game as TheGame).Viewport.Width / 2, (Game as TheGame).Viewport.Height - Configuration.ToRatio (155)),
				new Point (Configuration.ToRatio (164), -1),
				new Vector2 (0.5f, 1f));
			this.Add (button);
		}

		protected override void LoadContent ()
		{
			Rectangle view = (Game as TheGame).Viewport;
			// The container starts one viewport height below the view, and the slide animation
			// then moves location.Y to 0 over SlideDuration ms.
			this.bounds = new Rectangle (view.Location + new Point (0, view.Height), view.Size);
			addButton ();
			cross = new PictureGameElement (Game,
				"pictos/photo_arrowClose",
				Configuration.ToRatio (new Point (58)),
				Configuration.ToRatio (new Point (164)),
				null);
			cross.Initialize ();
			Add (cross);

			base.LoadContent ();
			new Animation (Game,
				delegate(float value, bool isdone) {
					this.location = new Point (this.location.X, (int)value);
				},
				new LinearInterpolator (this.location.Y, 0f, CameraScreen.SlideDuration));
		}

		/// <summary>
		/// Every child is disposed here, including the composition and the frame strips.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
			foreach (GameElement element in children) {
				element.Dispose ();
			}
		}

		public override void Draw (GameTime gameTime, SpriteBatch spriteBatch)
		{
			spriteBatch.Draw (Configuration.PlainColor, this.bounds, Color.Black);
			base.Draw (gameTime, spriteBatch);
			// Drawn last, the flash covers the children with white. The capture animation takes
			// flashAlpha from 1 to 0 over 664 ms at the default SlideDuration.
			spriteBatch.Draw (Configuration.PlainColor, this.bounds, Color.White * this.flashAlpha);
		}

		public bool HandleInput (TouchManager touchManager)
		{
			if (button != null) {
				if (touchManager.IsTapped (this.button)) {
					(Game as TheGame).Vibrate (false);
					if (this.composition.IsSaved) {
						// IsSaved is already true here, so this call writes the selfie to the
						// database.
						this.composition.Save (true);
						(Game as TheGame).Choose ();
						return true;
					} else {
						new Animation (Game,
							delegate(float value, bool isdone) {
								flashAlpha = value;
							},
							new LinearInterpolator (1f, 0f, CameraScreen.SlideDuration * 4));
						this.composition.Save ();
						this.addButton ();
						(Game as TheGame).PlaySound ("snd_apn");
						int edge = Configuration.ToRatio (30);
						// Four strips of thickness edge make a frame (top, left, bottom, right),
						// each one shifted by edge so that no corner is drawn twice.
						Add (new RectangleGameElement (Game, 0, 0, this.bounds.Width - edge, edge, Color.White));
						Add (new RectangleGameElement (Game, 0, edge, edge, this.bounds.Height - edge, Color.White));
						Add (new RectangleGameElement (Game, edge, this.bounds.Height - edge, this.bounds.Width - edge, edge, Color.White));
						Add (new RectangleGameElement (Game, this.bounds.Width - edge, 0, edge, this.bounds.Height - edge, Color.White));
						return false;
					}
				}
			}
			if (touchManager.IsTapped (cross)) {
				return true;
			}
			return false;
		}
	}
}
