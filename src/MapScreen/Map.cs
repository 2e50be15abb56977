/*
 * Shows a zoomable, draggable map built from a 5 by 4 grid of picture tiles. The container's
 * bounds cover the whole scaled map, while a separate viewport rectangle marks the part on screen.
 * Every move goes through centerOn, which clamps the map's offset, unloads tiles that left the
 * view and loads those entering it; loading a tile also adds markers for the places on it that
 * count as visited. changeScale resizes and repositions tiles, markers, labels and paths, then
 * re-centers on the same relative point. HandleInput turns pinches, button taps, drags and marker
 * taps into zooms, moves and selections, and ignores everything while an animation runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EMMA.MapScreen
{
	class Map : GameElementContainer
	{
		/// <summary>
		/// <see cref="Configuration"/>
		/// </summary>
		private static readonly Point nTiles = new Point(5, 4);
		/// <summary>
		/// <see cref="Configuration"/>
		/// </summary>
		private static readonly int tileSize = Configuration.ToRatio(1024);
		/// <summary>
		/// <see cref="Configuration"/>
		/// </summary>
		private static readonly int deadZone = 330;
		/// <summary>
		/// <see cref="Configuration"/>
		/// </summary>
		private static readonly Vector2 zoomLimits = new Vector2(1f, 2.2f);

		/// <summary>
		/// Maps each tile id to its picture, holding only tiles in view, since centerOn removes the
		/// others unless doNotUnload is set.
		/// </summary>
		private IDictionary<short, PictureGameElement> loadedTiles;
		/// <summary>
		/// Each entry holds a place key, its marker and its label, and the label may be null.
		/// Places reached from the path have positive keys, while keys from MapData.Others are
		/// stored negated, which keeps them out of selection and tile unloading.
		/// </summary>
		private IList<Pair<short, PictureGameElement, TextGameElement>> pointsOfInterest;
		/// <summary>
		/// Screen rectangle in which the map is visible; the base bounds instead span the whole map
		/// at the current scale.
		/// </summary>
		private Rectangle viewport;
		/// <summary>
		/// Zoom factor between zoomLimits.X and zoomLimits.Y; every size and position passes
		/// through atScale with it.
		/// </summary>
		private float scale;
		/// <summary>
		/// Keyed by MapData piece key, which changeScale uses again to look up each path's
		/// position.
		/// </summary>
		private IDictionary<string, PictureGameElement> paths;

		private PictureGameElement zoomInButton;
		private PictureGameElement zoomOutButton;

		/// <summary>
		/// Icon over the last place on the path, created at most once, when the tile holding that
		/// place first loads.
		/// </summary>
		private PictureGameElement here;

		private MapScreen parent;

		/// <summary>
		/// Last point passed to centerOn, in map coordinates; Resize re-centers on it.
		/// </summary>
		private Point center;

		/// <summary>
		/// Running move or zoom animation, or null; HandleInput does nothing while it is set.
		/// </summary>
		private Animation animation;

		/// <summary>
		/// Drives the vertical part of an animated move, while the Animation carries the horizontal
		/// part; advanced in Update.
		/// </summary>
		private Interpolator secondInterpolator;

		/// <summary>
		/// Set around re-centering calls so that tiles leaving the view stay loaded during that
		/// call.
		/// </summary>
		private bool doNotUnload;

		/// <summary>
		/// Place ids named in path piece keys but absent from the parent's path; their markers show
		/// as if visited.
		/// </summary>
		private List<short> fakeVisited;

		/// <summary>
		/// Sign of the last pinch's distance change: positive when the fingers moved closer,
		/// negative when apart, 0 once applied.
		/// </summary>
		private short lastPinchDir;

		/// <summary>
		/// The path loop must run before centerOn, because loading tiles there reads fakeVisited to
		/// decide which markers appear.
		/// </summary>
		public Map(
			Game game,
			Rectangle bounds,
			MapScreen parentScreen
		) :
			base(game, bounds)
		{
			here = null;
			doNotUnload = false;

			parent = parentScreen;
			loadedTiles = new Dictionary<short, PictureGameElement>();
			pointsOfInterest = new List<Pair<short, PictureGameElement, TextGameElement>>();

			scale = 1f;
			// The caller's bounds become the visible viewport, and the container's own bounds grow
			// to the full map size.
			viewport = this.bounds;
			this.bounds = new Rectangle(viewport.Location, totalSize);

			// create and add zoom buttons
			{
				Point size = new Vector2(Configuration.ToRatio(261) / 2f).ToPoint();
				Point distance = size / new Point(8);
				// Buttons are anchored at their bottom-right corner, so the minus button sits one
				// eighth of its size inside the viewport's bottom-right corner; a 40 by 40 button
				// leaves a 5 pixel gap.
				Point position = viewport.Location + viewport.Size - distance;

				zoomOutButton = new PictureGameElement(
					game,
					"pictos/map_minusBtn",
					position,
					size,
					new Vector2(1)
				);
				zoomOutButton.Initialize();

				// The plus button goes one button height plus one gap above the minus button.
				position -= new Point(0, size.Y + distance.Y);

				zoomInButton = new PictureGameElement(
					game,
					"pictos/map_plusBtn",
					position,
					size,
					new Vector2(1)
				);
				zoomInButton.Initialize();
			}

			// create and add paths
			{
				paths = new Dictionary<string, PictureGameElement>();
				fakeVisited = new List<short>();
				Vector2 anchor = new Vector2(.5f);
				// Each consecutive pair of places on the path names a segment such as "3-7" in
				// MapData, whose keys name the path pieces to draw.
				for (short i = 0; i < parent.Path.Length - 1; i++)
				{
					var map = MapData.Get($"{parent.Path[i]}-{parent.Path[i + 1]}");
					if (map != null)
					{
						foreach (string key in map.Keys)
						{
							// A piece shared by several segments is created only once.
							if (!paths.ContainsKey(key))
							{
								// Numbers in a piece key that are not on the path are recorded so
								// their places show as visited; a number may be recorded twice.
								foreach (string k in key.Split('-'))
								{
									if (
										short.TryParse(k, out short value) &&
										!parent.Path.Contains(value)
									)
									{
										fakeVisited.Add(value);
									}
								}
								var data = map[key];
								var position = getPoiPos(data);
								var path = new PictureGameElement(
									game,
									$"map/paths/{key}",
									position,
									null,
									anchor
								);
								path.Initialize();
								path.Resize(atScale(Configuration.ToRatio(path.SourceSize)));
								path.SetColor = Configuration.DarkGrey;
								paths.Add(key, path);
								Add(path, -1);
							}
						}
					}
				}
			}

			// center on current location
			centerOn(parent.Path.Count() > 0 ? parent.Path[parent.Path.Length - 1] : (short)1);

			// create and add other pois
			foreach (var other in MapData.Others)
			{
				// Other places get negated keys, a cursor texture at a fixed size of 14, and a
				// grey label placed by capitalTextPosition; since unloading only removes positive
				// keys, they stay for the map's lifetime.
				Pair<short, PictureGameElement, TextGameElement> poi = addPOI(
					new KeyValuePair<short, Tuple<short, uint, uint>>(
						(short)(-other.Key),
						other.Value
					),
					"pictos/option_sliderCursor",
					14
				);
				poi.Item2.SetColor = Configuration.Grey;
				Vector2 anchor = new Vector2(1, 1);
				poi.Item3 = new TextGameElement(
					game,
					Constants.Get($"map-poi-{poi.Item1}"),
					capitalTextPosition(anchor, poi.Item2),
					Configuration.Grey,
					anchor,
					Configuration.GetFontSize("message.time"),
					null
				);
				poi.Item3.Initialize();
				Add(poi.Item3, -1);
			}
		}

		/// <summary>
		/// Missing dimensions keep the current viewport size, so Resize(y: 500) changes only the
		/// height.
		/// </summary>
		public void Resize(
			int? x = null,
			int? y = null,
			bool reCenter = true
		) => Resize(
			new Point(x ?? viewport.Width, y ?? viewport.Height),
			reCenter
		);

		/// <summary>
		/// With reCenter true the map returns to the last centered point; with false it first takes
		/// the point under the viewport's center, so the view stays put. The move is animated, and
		/// doNotUnload keeps tiles loaded during it.
		/// </summary>
		public void Resize(
			Point size,
			bool reCenter = true
		)
		{
			viewport.Size = size;
			// Update runs first so the viewport's position follows the latest translation before
			// map coordinates are read.
			Update(new GameTime());
			if (!reCenter)
			{
				center = inMapPos(viewport.Center);
			}
			doNotUnload = true;
			centerOn(center, true);
			doNotUnload = false;
		}

		/// <summary>
		/// A horizontal anchor off the middle shifts the label one pixel, and a vertical anchor
		/// past the middle lifts it one marker height. For anchor (1, 1) and a marker at (100, 200)
		/// with height 14 the result is (99, 186).
		/// </summary>
		private static Point capitalTextPosition(Vector2 anchor, PictureGameElement marker)
		{
			int multiplierX = 0;
			if (anchor.X != .5f)
			{
				if (marker.Bounds.Width * anchor.X > .5f)
				{
					multiplierX = -1;
				}
				else
				{
					multiplierX = 1;
				}
			}
			int multiplierY = 0;
			if (anchor.Y != .5f)
			{
				if (anchor.Y > .5f)
				{
					multiplierY = -1;
				}
				else
				{
					multiplierY = 1;
				}
			}
			return new Point(
				marker.Location.X + multiplierX,
				marker.Location.Y + (marker.Bounds.Height * multiplierY)
			);
		}

		/// <summary>
		/// Full map size at the current scale: 5 by 4 tiles.
		/// </summary>
		private Point totalSize => nTiles * atScale(new Point(tileSize));

		/// <summary>
		/// Tiles are numbered row by row, 5 per row, so tile 7 is column 2, row 1, and starts at
		/// (2, 1) times the scaled tile size.
		/// </summary>
		private Point tilePosition(short id) => new Point((id % nTiles.X) * atScale(tileSize), (id / nTiles.X) * atScale(tileSize));

		/// <summary>
		/// A place's position is its tile's corner plus its offset inside the tile, converted by
		/// ToRatio and scaled.
		/// </summary>
		private Point getPoiPos(Tuple<short, uint, uint> point) =>
			tilePosition(point.Item1) +
			atScale(
				Configuration.ToRatio(
					new Point((int)point.Item2, (int)point.Item3)
				)
			);

		/// <summary>
		/// Creates a marker centered on a place, sized from size or, when null, from the texture's
		/// own size, and registers it in pointsOfInterest and as a child with no label.
		/// </summary>
		private Pair<short, PictureGameElement, TextGameElement> addPOI(
			KeyValuePair<short, Tuple<short, uint, uint>> point,
			string textureName,
			int? size = null
		)
		{
			Point pos = getPoiPos(point.Value);

			var poi = new PictureGameElement(
				Game,
				textureName,
				pos,
				new Point(),
				new Vector2(.5f)
			);
			poi.Initialize();
			poi.Resize(atScale(Configuration.ToRatio(size.HasValue ? new Point(size.Value) : poi.SourceSize)));

			var pair = new Pair<short, PictureGameElement, TextGameElement>(
				point.Key,
				poi,
				null
			);

			pointsOfInterest.Add(pair);
			Add(pair.Item2, -1);

			return pair;
		}

		/// <summary>
		/// Does nothing for a loaded tile. Otherwise it adds the tile picture, then markers for
		/// places on it that are visited, named by a path piece, or all of them once the story has
		/// reached its end, and finally stably reorders children so tiles come first, other
		/// pictures next, then labels.
		/// </summary>
		private void loadAndAddTileIfNeeded(short id)
		{
			if (!loadedTiles.ContainsKey(id))
			{
				var background = new PictureGameElement(
					Game,
					Configuration.PlainColor,
					tilePosition(id),
					atScale(new Point(tileSize, tileSize))
				);
				// Starts as a light grey block, then takes the slice texture; the color goes back
				// to white so the texture is not tinted.
				background.SetColor = Configuration.LightGrey;
				background.Initialize();

				var picture = base.Game.Content.Load<Texture2D>($"map/tiles/slice{Utils.PadTimeComponent(id)}");
				background.ChangeTexture(picture.Name, picture, picture.Bounds);
				background.SetColor = Color.White;

				Add(background, -1);
				loadedTiles.Add(id, background);



				bool visited = ((TheGame)Game).ConversationScreen.Story.ReachedTheEnd();
				foreach (var poi in MapData.GetAllPOIFor(id))
				{
					bool v = visited || parent.Visited(poi.Key) || fakeVisited.Contains(poi.Key);
					if (v)
					{
						var p = addPOI(
							poi,
							$"pictos/map_poi{(v ? "Off" : "_inactif")}",
							null
						);
						// The last place on the path gets a dark grey label and the icon; the
						// label is lifted by the icon's height less half the marker, so it sits
						// above the icon.
						if (v && parent.Path.Last() == poi.Key)
						{
							createAndAddCartelFor(p, Configuration.DarkGrey);

							// add "you are here" icon
							if (here == null)
							{
								here = new PictureGameElement(
									Game,
									"pictos/map_poiHere",
									p.Item2.Bounds.Center,
									new Point((int)(p.Item2.Bounds.Width * 1.5f), -1),
									new Vector2(.5f, 1)
								);
								here.Initialize();
								Add(here, -1);
								p.Item3.MoveBy(new Point(0, -(here.Bounds.Height - (p.Item2.Bounds.Height / 2))));
							}
						}
					}
				}

				// re-sort children in order to put tiles in background with their pois
				children = children
					.OrderBy(a => a is PictureGameElement ? (loadedTiles.Values.Contains(a) ? 0 : 2) : 10)
					.ToList();
			}
		}

		/// <summary>
		/// Builds a boxed label centered above the marker, with a gap growing from 10 to 20 ratio
		/// units as scale nears zoomLimits.Y: at scale 1 the factor is about 0.45, giving 14 after
		/// truncation. The default background is the selection color.
		/// </summary>
		private void createAndAddCartelFor(
			Pair<short, PictureGameElement, TextGameElement> poi,
			Color? backgroundColor = null
		)
		{
			poi.Item3 = new BackgroundTextGameElement(
				Game,
				Constants.Get($"map-poi-{poi.Item1}"),
				new Point(
					poi.Item2.Location.X,
					poi.Item2.Location.Y -
					Configuration.ToRatio(
						(int)MathHelper.LerpPrecise(
							10,
							20,
							scale / zoomLimits.Y
						)
					) -
					(poi.Item2.Bounds.Height / 2)
				),
				Color.White,
				backgroundColor ?? Configuration.MainColor,
				borderAnchor: new Vector2(.5f, 1),
				fontSize: Configuration.GetFontSize(Constants.Fonts.Message)
			);
			poi.Item3.Initialize();
			Add(poi.Item3, -1);
		}

		/// <summary>
		/// Removes and disposes a place's label if it has one, then clears it so later code sees
		/// null.
		/// </summary>
		private void removeAndDestroyCartelFor(
			Pair<short, PictureGameElement, TextGameElement> poi
		)
		{
			if (poi.Item3 != null)
			{
				if (children.Contains(poi.Item3))
				{
					children.Remove(poi.Item3);
				}
				poi.Item3.Dispose();
				poi.Item3 = null;
			}
		}

		/// <summary>
		/// Removes a loaded tile with markers and labels of positive-key places on it; nothing
		/// happens while doNotUnload is set.
		/// </summary>
		private void unloadTileIfNeeded(short id)
		{
			if (!doNotUnload)
			{
				if (loadedTiles.ContainsKey(id))
				{
					// dispose poi's
					var elementsToRemove = new List<Pair<short, PictureGameElement, TextGameElement>>();
					// Pairs are collected first and removed afterwards, since pointsOfInterest
					// can't change while enumerated.
					foreach (var pair in pointsOfInterest)
					{
						if (pair.Item1 > 0)
						{
							// A place is removed with its own tile, the one that loaded it, even
							// when its marker overlaps a neighbour.
							if (MapData.Get(pair.Item1).Item1 == id)
							{
								children.Remove(pair.Item2);
								children.Remove(pair.Item3);
								elementsToRemove.Add(pair);
							}
						}
					}
					foreach (var e in elementsToRemove)
					{
						pointsOfInterest.Remove(e);
					}

					// dispose tile
					loadedTiles[id].Dispose();
					children.Remove(loadedTiles[id]);
					loadedTiles.Remove(id);
				}
			}
		}

		/// <summary>
		/// Looks up the place's tile and its offset inside that tile, then centers there.
		/// </summary>
		private void centerOn(short id, bool animate = false)
		{
			var tile = MapData.Get(id);
			centerOn(
				tile.Item1,
				new Vector2(
					tile.Item2,
					tile.Item3
				).ToPoint(),
				animate
			);
		}

		/// <summary>
		/// The tile is loaded first because its location is read next.
		/// </summary>
		private void centerOn(short id, Point point, bool animate = false)
		{
			loadAndAddTileIfNeeded(id);
			centerOn(
				loadedTiles[id].Location +
				atScale(Configuration.ToRatio(point)),
				animate
			);
		}

		private void centerOn(Point point, bool animate = false)
		{
			center = point;
			var halfWidth = viewport.Width / 2;
			var halfHeight = viewport.Height / 2;
			var xBounds = totalSize.X - viewport.Width;
			var yBounds = totalSize.Y - viewport.Height;
			// subtract a little to tell you that you can't go any lower
			var deadZone = atScale(Configuration.ToRatio(Map.deadZone));
			// Horizontally the offset stays between -xBounds and 0, so no gap shows at either
			// side; vertically its upper limit is -deadZone. For a viewport 1000 wide and point.X
			// = 200, the raw offset 300 is clamped to 0.
			var newPoint = new Point(
				MathHelper.Clamp(halfWidth - point.X, -xBounds, 0),
				MathHelper.Clamp(halfHeight - point.Y, -yBounds, -deadZone)
			);
			// Kept so an animated move can start from here after tiles for the target view are
			// chosen.
			var loc = location;
			Move(
				viewport.Left + newPoint.X,
				viewport.Top + newPoint.Y
			);
			// Corners are read at the target position; integer division puts a corner 2.5 tiles in
			// inside tile 2.
			var topLeftTile = inTilePos(new Point(viewport.Left, viewport.Top));
			var bottomRightTile = inTilePos(new Point(viewport.Right, viewport.Bottom));
			var ids = new List<short>();
			for (short r = (short)topLeftTile.Y; r <= bottomRightTile.Y; r++)
			{
				for (short c = (short)topLeftTile.X; c <= bottomRightTile.X; c++)
				{
					ids.Add((short)((r * nTiles.X) + c));
				}
			}
			// The key list is copied with ToList because unloading changes loadedTiles.
			foreach (var id in loadedTiles.Keys.Except(ids).ToList())
			{
				unloadTileIfNeeded(id);
			}
			// Ids of 20 or more, from a corner past the last row, are skipped.
			foreach (var id in ids.Where(x => x < nTiles.X * nTiles.Y))
			{
				// load new ones
				loadAndAddTileIfNeeded(id);
			}
			if (animate)
			{
				// The map returns to its old location, then X eases through the Animation's
				// interpolator and Y through secondInterpolator, both cubic-out toward newPoint.
				// Any running animation is cancelled first.
				Move(loc.X, loc.Y);
				secondInterpolator = new CubicOutInterpolator(location.Y - viewport.Top, newPoint.Y);
				if (animation != null)
				{
					animation.Cancel();
				}
				animation = new Animation(
					Game,
					(value, isDone) =>
					{
						Move(
							viewport.Left + (int)value,
							viewport.Top + (int)secondInterpolator.Value
						);
						if (isDone)
						{
							// Clearing both fields re-enables input in HandleInput.
							animation = null;
							secondInterpolator = null;
						}
					},
					new CubicOutInterpolator(location.X - viewport.Left, newPoint.X)
				);
			}
			Update(new GameTime());
		}

		private Point atScale(Point point) => new Point(atScale(point.X), atScale(point.Y));

		/// <summary>
		/// Rounds half away from zero, so 15 at scale 1.5 becomes 23.
		/// </summary>
		private int atScale(int x) => (int)Math.Round(x * scale, 0, MidpointRounding.AwayFromZero);

		private Point atScale(int x, int y) => new Point(atScale(x), atScale(y));

		/// <summary>
		/// Converts screen coordinates to map coordinates by removing the map's location.
		/// </summary>
		private Point inMapPos(Point pos) => pos - location;

		private Point inTilePos(Point pos)
		{
			Point mapPos = inMapPos(pos);
			return new Point(mapPos.X / atScale(tileSize), mapPos.Y / atScale(tileSize));
		}

		/// <summary>
		/// Rescales everything, then re-centers so the viewport's center stays at the same fraction
		/// of the map: doubling a 5000 wide map moves a center at x 2500 to 5000.
		/// </summary>
		private void changeScale(float newScale)
		{
			Point oldSize = bounds.Size;

			scale = newScale;
			bounds.Size = totalSize;
			foreach (var key in loadedTiles.Keys)
			{
				loadedTiles[key].Resize(atScale(tileSize, tileSize));
				loadedTiles[key].Move(tilePosition(key));
			}
			foreach (var poi in pointsOfInterest)
			{
				// Cursor-textured markers keep the fixed size 14 they were created with; others
				// use their texture size.
				poi.Item2.Resize(
					atScale(
						Configuration.ToRatio(
							((poi.Item2.Texture.Name == "pictos/option_sliderCursor") ?
							new Point(14) :
							poi.Item2.SourceSize)
						)
					)
				);
				poi.Item2.Move(getPoiPos(MapData.Get(poi.Item1)));
				if (poi.Item3 != null)
				{
					// Negative keys carry plain labels placed by capitalTextPosition; positive
					// keys carry boxed labels with the same gap as createAndAddCartelFor.
					if (poi.Item1 < 0)
					{
						poi.Item3.Move(capitalTextPosition(poi.Item3.Anchor, poi.Item2));
					}
					else
					{
						poi.Item3.Move(
							poi.Item2.Location.X,
							poi.Item2.Location.Y - (poi.Item2.Bounds.Height / 2) - Configuration.ToRatio((int)MathHelper.LerpPrecise(
								10,
								20,
								scale / zoomLimits.Y
							))
						);
						// The icon follows the current place, and the label is lifted above it
						// again.
						if (here != null && poi.Item1 == parent.Path.Last())
						{
							here.Resize(new Point((int)(poi.Item2.Bounds.Width * 1.5f), -1));
							here.Move(getPoiPos(MapData.Get(poi.Item1)));
							poi.Item3.MoveBy(new Point(0, -(here.Bounds.Height - (poi.Item2.Bounds.Height / 2))));
						}
					}
				}
			}
			foreach (var path in paths)
			{
				path.Value.Resize(atScale(Configuration.ToRatio(path.Value.SourceSize)));
				path.Value.Move(getPoiPos(MapData.Get(path.Key)[path.Key]));
			}
			centerOn(bounds.Size * inMapPos(viewport.Center) / oldSize);
		}

		/// <summary>
		/// Eases the scale linearly from its current value, calling changeScale each frame;
		/// clearing animation at the end re-enables input.
		/// </summary>
		private void animatedScaleChange(float newScale)
		{
			animation = new Animation(
				Game,
				(value, isDone) =>
				{
					changeScale(value);
					if (isDone)
					{
						animation = null;
					}
				},
				new LinearInterpolator(scale, newScale)
			);
		}

		/// <summary>
		/// Selects the first non-negative place whose marker or label contains the tap, after
		/// unselecting all, and reports whether one was hit.
		/// </summary>
		private bool handleSelectInput(GestureSample gesture)
		{
			foreach (var poi in pointsOfInterest)
			{
				if (
					poi.Item1 >= 0 &&
					(poi.Item2.Bounds.Contains(gesture.Position) || (poi.Item3 != null && poi.Item3.Bounds.Contains(gesture.Position)))
				)
				{
					UnselectAll();
					select(poi);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Same selection as above, but asks the touch manager whether each element was tapped.
		/// </summary>
		private void handleSelectInput(
			TouchManager touchManager
		)
		{
			foreach (var poi in pointsOfInterest)
			{
				if (
					poi.Item1 >= 0 &&
					(touchManager.IsTapped(poi.Item2) || (poi.Item3 != null && touchManager.IsTapped(poi.Item3)))
				)
				{
					UnselectAll();
					select(poi);
					return;
				}
			}
		}

		/// <summary>
		/// Handles only the first tap inside the viewport; doNotUnload keeps tiles loaded while the
		/// selection re-centers.
		/// </summary>
		public void HandleSelectInput(TouchManager touchManager)
		{
			doNotUnload = true;
			foreach (var gesture in touchManager.Gestures(GestureType.Tap, viewport))
			{
				handleSelectInput(gesture);
				break;
			}
			doNotUnload = false;
		}

		/// <summary>
		/// With limits 1 and 2.2, one step of 1.2 goes from either limit to the other, and Math.Min
		/// or Math.Max caps the target at the limit.
		/// </summary>
		private void zoomIn() => animatedScaleChange(Math.Min(zoomLimits.Y, scale + 1.2f));

		private void zoomOut() => animatedScaleChange(Math.Max(zoomLimits.X, scale - 1.2f));

		public override void HandleInput(TouchManager touchManager)
		{
			if (animation != null)
			{
				return;
			}

			// pinch zoom
			foreach (var gesturePinch in touchManager.Gestures(GestureType.PinchComplete))
			{
				// A finished pinch applies the stored direction: fingers closer zooms out, apart
				// zooms in, none does nothing.
				if (lastPinchDir != 0)
				{
					if (lastPinchDir > 0)
					{
						zoomOut();
					}
					else
					{
						zoomIn();
					}
					lastPinchDir = 0;
				}
				return;
			}
			foreach (var gesturePinch in touchManager.Gestures(GestureType.Pinch, viewport))
			{
				// Distance before this step (positions minus deltas) minus the distance now, so it
				// is positive when the fingers close in.
				float change =
					Vector2.Distance(gesturePinch.Position - gesturePinch.Delta, gesturePinch.Position2 - gesturePinch.Delta2) -
					Vector2.Distance(gesturePinch.Position, gesturePinch.Position2);
				// Stores only the sign of the change; a zero change gives 0, so no zoom.
				lastPinchDir = (short)Math.Sign(change);
				return;
			}
			// select
			if (touchManager.IsTapped(((TheGame)Game).Viewport, null, false))
			{
				// Zoom buttons take taps only while zooming that way is possible; otherwise a tap
				// inside the viewport may select a place.
				if (scale < zoomLimits.Y && touchManager.IsTapped(zoomInButton))
				{
					zoomIn();
				}
				else if (scale > zoomLimits.X && touchManager.IsTapped(zoomOutButton))
				{
					zoomOut();
				}
				else if (touchManager.IsTapped(viewport, null, false))
				{
					handleSelectInput(touchManager);
				}
			}
			// dragging
			foreach (var gestureDrag in touchManager.Gestures(GestureType.FreeDrag, viewport))
			{
				// The center moves against the finger's motion, so the map follows the finger;
				// only the first drag is used, then consumed.
				centerOn(inMapPos(viewport.Center - gestureDrag.Delta.ToPoint()));
				touchManager.ConsumeGesture(gestureDrag);
				break;
			}
		}

		public override void Draw(
			GameTime gameTime,
			SpriteBatch spriteBatch
		)
		{
			// draw background
			spriteBatch.Draw(
				Configuration.PlainColor,
				viewport,
				Configuration.LightGrey
			);
			// draw tiles
			foreach (var element in loadedTiles.Values)
			{
				element.Draw(gameTime, spriteBatch);
			}
			foreach (var element in children)
			{
				// A child is drawn when it overlaps the game's viewport, or when no animation runs
				// and it overlaps the map's viewport.
				if (((animation != null) || !viewport.Intersects(element.Bounds)) && !((TheGame)Game).Viewport.Intersects(element.Bounds))
				{
					continue;
				}
				element.Draw(gameTime, spriteBatch);
			}
			// draw UI
			zoomInButton.Draw(gameTime, spriteBatch);
			zoomOutButton.Draw(gameTime, spriteBatch);
		}

		/// <summary>
		/// Advances the vertical move interpolator, which the Animation doesn't drive. The
		/// viewport's X follows translation while Y stays, and zoom buttons fade to 0.35 alpha at
		/// their limit or during an animation.
		/// </summary>
		public override void Update(
			GameTime gameTime,
			Point translation
		)
		{
			base.Update(gameTime, translation);
			if (secondInterpolator != null)
			{
				secondInterpolator.Update(gameTime);
			}
			viewport.Location = new Point(
				translation.X,
				viewport.Location.Y
			);
			// update buttons (also disable / enable them)
			zoomInButton.Update(gameTime, translation);
			zoomInButton.Alpha = ((scale == zoomLimits.Y) || animation != null) ? .35f:1;
			zoomOutButton.Update(gameTime, translation);
			zoomOutButton.Alpha = ((scale == zoomLimits.X) || animation != null) ? .35f:1;
		}

		/// <summary>
		/// Vibrates, lights the marker, recolors an existing boxed label or creates one, lights the
		/// icon for the current place, then animates the view there and opens the parent's journal.
		/// </summary>
		private void select(Pair<short, PictureGameElement, TextGameElement> pointOfInterest)
		{
			((TheGame)Game).Vibrate(true);
			pointOfInterest.Item2.ChangeTexture(
				"pictos/map_poiOn"
			);
			if (pointOfInterest.Item3 != null && pointOfInterest.Item3 is BackgroundTextGameElement)
			{
				(pointOfInterest.Item3 as BackgroundTextGameElement).BackgroundColor = Configuration.MainColor;
			}
			else
			{
				createAndAddCartelFor(pointOfInterest);
			}
			if (here != null && pointOfInterest.Item1 == parent.Path.Last())
			{
				here.ChangeTexture(
					"pictos/map_poiHere_on"
				);
			}
			centerOn(pointOfInterest.Item1, true);
			parent.OpenJournal(pointOfInterest.Item1);
		}

		/// <summary>
		/// Resets every positive-key place: marker off, the current place's boxed label back to
		/// dark grey, other labels removed, icon back to normal.
		/// </summary>
		public void UnselectAll()
		{
			foreach (var pair in pointsOfInterest)
			{
				if (pair.Item1 > 0)
				{
					pair.Item2.ChangeTexture(
						"pictos/map_poiOff"
					);
					if (parent.Path.Last() == pair.Item1 && pair.Item3 is BackgroundTextGameElement)
					{
						(pair.Item3 as BackgroundTextGameElement).BackgroundColor = Configuration.DarkGrey;
					}
					else
					{
						removeAndDestroyCartelFor(pair);
					}
					if (here != null && pair.Item1 == parent.Path.Last())
					{
						here.ChangeTexture("pictos/map_poiHere");
					}
				}
			}
		}
	}
}
