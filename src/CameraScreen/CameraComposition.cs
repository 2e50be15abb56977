/*
 * Builds a selfie from two picture layers: a wider, blurred background and a foreground. While it
 * is unsaved, it tilts both layers by the movement detector's rotation; saving freezes the pose.
 * LoadContent derives both layer names from the picture name, creates the layers, and then either
 * fades them in with a looping random blur or shows them at full alpha when the composition is
 * already saved. Each frame, Update copies the container alpha onto every child and, while
 * unsaved, recomputes the layer rotation. Draw ends the shared sprite batch, draws both layers
 * through the blur effect with different distances, and then restarts the batch. GetFromDatabase
 * renders a stored selfie once into an offscreen texture.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;

namespace EMMA.CameraScreen
{
	class CameraComposition : GameElementContainer
	{
		string pictureName;
		PictureGameElement background;
		PictureGameElement foreground;
		IMovementDetector movementDetector;
		float rotation;
		float translation;
		public bool IsSaved;

		Effect blur;
		Vector2 pixelSize;
		Vector2 blurDistance;
		Random random;
		Animation blurAnimation;

		public CameraComposition (Game game, string pictureName) : base(game)
		{
			this.Alpha = 0f;
			this.IsSaved = false;
			this.pictureName = pictureName;
			this.rotation = 0f;
			this.translation = 0f;
			this.random = new Random ();
		}

		/// <summary>
		/// Creates a throwaway composition and applies the stored rotation, translation and blur
		/// when a selfie exists for fullPictureName. It draws the composition once into a
		/// viewport-sized render target, unloads the composition's content and returns the target,
		/// which is not disposed here.
		/// </summary>
		public static Texture2D GetFromDatabase (Game game, string pictureName, string fullPictureName)
		{
			GameTime gameTime = new GameTime ();
			CameraComposition composition = new CameraComposition (game, pictureName);
			// Calling Save before Initialize marks the composition saved, so LoadContent shows the
			// layers at full alpha with no fade-in and no blur cycle, and Update never reads a
			// movement detector.
			composition.Save ();
			composition.Initialize ();
			Selfie? selfie = Database.GetDB ().GetSelfie (fullPictureName);
			if (selfie != null) {
				composition.rotation = selfie.Value.Rotation;
				composition.translation = selfie.Value.Translation;
				// Saved compositions never recompute layer rotation in Update, so the stored
				// rotation must be pushed onto the layers here.
				composition.updateLayers ();
				// This is written after Initialize so the stored blur replaces the (4, 1.2)
				// default that LoadContent sets.
				composition.blurDistance = selfie.Value.Blur;
				composition.Update (gameTime, Point.Zero);
			}
			RenderTarget2D render = new RenderTarget2D (game.GraphicsDevice, (game as TheGame).Viewport.Width, (game as TheGame).Viewport.Height);
			game.GraphicsDevice.SetRenderTarget (render);
			SpriteBatch spriteBatch = new SpriteBatch (game.GraphicsDevice);
			(game as TheGame).ScreenManager.BeginSpriteBatch (spriteBatch);
			composition.Draw (gameTime, spriteBatch);
			(game as TheGame).ScreenManager.EndSpriteBatch (spriteBatch);
			// Drawing goes back to the back buffer before the render target is returned as a
			// texture.
			game.GraphicsDevice.SetRenderTargets (null);
			spriteBatch.Dispose ();
			composition.UnloadContent ();
			return render;
		}

		/// <summary>
		/// The first call only freezes the composition. A later Save(true), made once IsSaved is
		/// already true, also stores pictureName, the map location, rotation, translation and blur
		/// in the database. Every call stops the movement detector and the blur loop, so the
		/// current pose and blur stay as they are.
		/// </summary>
		public void Save (bool isReal = false)
		{
			if (isReal && IsSaved) {
				Database.GetDB ().AddSelfie (pictureName, (Game as TheGame).ConversationScreen.Story.MapLocation, this.rotation, this.translation, this.blurDistance, true);
			}
			IsSaved = true;
			if (movementDetector != null) {
				movementDetector.Dispose ();
				movementDetector = null;
			}
			if (blurAnimation != null) {
				blurAnimation.Cancel ();
				blurAnimation = null;
			}
		}

		protected override void LoadContent ()
		{
			if (Game is TheGame) {
				TheGame theGame = Game as TheGame;
				blur = Utils.LoadEffect (Game.Content, "shaders/blur");
				blurDistance = new Vector2 (4f, 1.2f);
				// Both layers are anchored at their centres on the viewport centre; for example, a
				// 720x1280 viewport gives (360, 640).
				Point halfSize = theGame.Viewport.Size / new Point (2);
				Vector2 center = new Vector2 (0.5f, 0.5f);
				// The text before any '@' is split on '-'. For example, "a - b@x" gives "a " and "
				// b", which are trimmed to "a" for the foreground and "b" for the background. Any
				// other number of parts uses the whole pictureName, '@' part included, for both
				// layers.
				string[] names = (pictureName.Contains ("@") ? pictureName.Split ('@') [0] : pictureName).Split ('-');
				if (names.Length != 2) {
					names = new string[] { pictureName, pictureName };
				}
				names [0] = names [0].Trim (' ');
				names [1] = names [1].Trim (' ');
				background = new SelfiePictureGameElement (Game,
					string.Format ("selfies/bg/{0}", names [1]),
					halfSize, new Point ((int)(theGame.Viewport.Width * 1.1), -1), center);
				background.Initialize ();
				background.Alpha = 0f;
				Add (background);
				Texture2D foregroundTexture = Game.Content.Load<Texture2D> (string.Format ("selfies/fg/{0}", names [0]));
				foreground = new SelfiePictureGameElement (Game, foregroundTexture,
					halfSize, new Point (theGame.Viewport.Width, -1), center);
				foreground.Initialize ();
				foreground.Alpha = 0f;
				Add (foreground);
				// This is the reciprocal of the background's drawn size, passed to the shader as
				// PixelWidth and PixelHeight; an 800-wide background gives 0.00125.
				pixelSize = new Vector2 (1f) / background.Bounds.Size.ToVector2 ();
				base.LoadContent ();
				// After base loading, the bounds are resized to the foreground's size and keep
				// their location.
				this.bounds = new Rectangle (this.bounds.Location, foreground.Bounds.Size);
				if (!this.IsSaved) {
					// An unsaved composition fades from alpha 0 to 1 over SlideDuration ms while
					// the blur loop runs. Update spreads this alpha to both layers.
					new Animation (Game,
						delegate (float value, bool isdone) {
							this.Alpha = value;
						},
						new LinearInterpolator (0f, 1f, CameraScreen.SlideDuration),
						CameraScreen.SlideDuration * 2);
					nextblur ();
				} else {
					this.Alpha = 1f;
					background.Alpha = 1f;
					foreground.Alpha = 1f;
				}
			}
		}

		/// <summary>
		/// Each run blends blurDistance.X from its current value to a random target in [0, 4) over
		/// 500 to 1199 ms, then starts the next run, looping until Save or Dispose cancels it.
		/// </summary>
		void nextblur ()
		{
			// The field is overwritten on every run, so Save and Dispose always reach the current
			// step of the loop.
			blurAnimation = new Animation (Game, delegate(float value, bool isdone) {
				blurDistance.X = value;
				if (isdone) {
					nextblur ();
				}
			}, new LinearInterpolator (blurDistance.X, (float)random.NextDouble () * 4f, random.Next (500, 1200)));
		}

		/// <summary>
		/// Unlike Save, this leaves both fields set after releasing them.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
			if (movementDetector != null) {
				movementDetector.Dispose ();
			}
			if (blurAnimation != null) {
				blurAnimation.Cancel ();
			}
		}

		/// <summary>
		/// The background turns a quarter as much as the foreground. For example, 3 degrees gives
		/// about 0.0524 rad for the foreground and 0.0131 rad for the background.
		/// </summary>
		void updateLayers ()
		{
			GameTime gameTime = new GameTime ();
			background.Rotation = MathHelper.ToRadians (rotation) * 0.25f;
			foreground.Rotation = MathHelper.ToRadians (rotation);
			background.Update (gameTime, Point.Zero);
			foreground.Update (gameTime, Point.Zero);
		}

		public override void Update (GameTime gameTime, Point translation)
		{
			// Copying the alpha here is how the container's fade-in reaches both layers.
			foreach (GameElement child in this.children) {
				child.Alpha = this.Alpha;
			}
			if (!IsSaved) {
				// Rotation is limited to [-3, 3]; a reading of 5 becomes 3, and a missing detector
				// gives 0.
				rotation = MathHelper.Clamp (movementDetector?.Rotation ?? 0f, -3f, 3f);
				updateLayers ();
			} else {
				// Once saved, the last rotation is kept and the layers are only refreshed.
				background.Update (gameTime, Point.Zero);
				foreground.Update (gameTime, Point.Zero);
			}
		}

		/// <summary>
		/// The blur effect needs its own Begin. Immediate mode applies each parameter change to the
		/// very next layer draw.
		/// </summary>
		public override void Draw (GameTime gameTime, SpriteBatch spriteBatch)
		{
			(Game as TheGame).ScreenManager.EndSpriteBatch (spriteBatch);

			blur = Utils.SetEffectParameter (blur, "PixelWidth", pixelSize.X);
			blur = Utils.SetEffectParameter (blur, "PixelHeight", pixelSize.Y);
			spriteBatch.Begin (SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, blur);
			// The background gets X*Y and the foreground X-Y. With the (4, 1.2) default, that is
			// 4.8 and 2.8, so the background stays blurrier.
			blur = Utils.SetEffectParameter (blur, "Distance", blurDistance.X * blurDistance.Y);
			background.Draw (gameTime, spriteBatch);
			blur = Utils.SetEffectParameter (blur, "Distance", blurDistance.X - blurDistance.Y);
			foreground.Draw (gameTime, spriteBatch);
			spriteBatch.End ();

			(Game as TheGame).ScreenManager.BeginSpriteBatch (spriteBatch);
		}
	}
}
