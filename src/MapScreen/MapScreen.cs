/*
 * Shows the travelled route as a map under a top bar, with a journal page that can be laid over it
 * for one place. The route is read once from the database when the screen is built, and other code
 * can query it through Path and Visited. LoadContent must run before OpenJournal or any drawing,
 * because the labels and the journal are placed from the bar. While the journal is open, the bar
 * closes it instead of the screen, and the map gets no input.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.MapScreen
{
    /// <summary>
    /// The map of the route travelled, opened from the chat's header. A tap on a visited place
    /// opens its journal: its name and the pictures taken there.
    /// </summary>
    class MapScreen : Screen
    {
        private Map map;
        private Rectangle bar;
        private TextGameElement back;
        private TextGameElement journalBack, journalTitle, journalEmpty;
        private List<Texture2D> journalPictures;
        private bool journalOpen;

        /// <summary>
        /// The places travelled through, in order, the current one last.
        /// </summary>
        public short[] Path { get; private set; }

        /// <summary>
        /// Each stored step is a pair of places. The first pair's starting place is kept only when
        /// it is above zero, and every pair then adds its destination. For example, (0,3),(3,5)
        /// gives [3,5], while (2,3),(3,5) gives [2,3,5].
        /// </summary>
        public MapScreen()
        {
            List<short> path = new List<short>();
            foreach (var step in Database.GetDB().GetPaths())
            {
                if (path.Count == 0 && step.Item1 > 0)
                    path.Add((short)step.Item1);
                path.Add((short)step.Item2);
            }
            Path = path.ToArray();
        }

        public bool Visited(short locationID)
        {
            // This is a linear search over the whole route, so a place counts however many times
            // it was passed.
            return Path.Contains(locationID);
        }

        public override void LoadContent()
        {
            Rectangle viewport = Manager.Viewport;
            // The bar height is scaled from 130 by ToRatio, and the map takes the full width of
            // the viewport below the bar.
            bar = new Rectangle(0, 0, viewport.Width, Configuration.ToRatio(130));
            back = label(Constants.Get("map-back"));
            map = new Map(Manager.Game, new Rectangle(0, bar.Bottom, viewport.Width, viewport.Height - bar.Bottom), this);
            map.Initialize();
        }

        private TextGameElement label(string text)
        {
            // The label is anchored by its left edge and centred vertically on the bar, so bar
            // must be set before the first call.
            TextGameElement element = new TextGameElement(Manager.Game, $"< {text}", new Point(Configuration.ToRatio(40), bar.Center.Y), Color.White, new Vector2(0, 0.5f), Configuration.GetFontSize("options.button"));
            element.Initialize();
            return element;
        }

        /// <summary>
        /// The journal elements and pictures are rebuilt on every call, so reopening a place reads
        /// its pictures from the database again.
        /// </summary>
        public void OpenJournal(short locationID)
        {
            journalOpen = true;
            journalBack = label(Constants.Get("journal-back"));
            journalTitle = new TextGameElement(Manager.Game, Constants.Get($"map-poi-{locationID}"), new Point(Manager.Viewport.Center.X, bar.Bottom + Configuration.ToRatio(40)),
                Color.White, new Vector2(0.5f, 0), Configuration.GetFontSize("options.title"));
            journalTitle.Initialize();
            journalEmpty = new TextGameElement(Manager.Game, Constants.Get("journal-empty"), new Point(Manager.Viewport.Center.X, journalTitle.Bounds.Bottom + Configuration.ToRatio(40)),
                Configuration.LightGrey, new Vector2(0.5f, 0));
            journalPictures = Database.GetDB().GetSelfiesAtLocation(locationID).Select(selfie => Utils.GetPicture(Manager.Game, selfie.Name, null)).ToList();
        }

        public override void UnloadContent()
        {
        }

        public override void HandleInputs(GameTime gameTime, TouchManager touchManager)
        {
            if (journalOpen)
            {
                // A bar tap only closes the journal and clears the map's selection, and the early
                // return keeps the touch away from the map.
                if (touchManager.IsTapped(bar))
                {
                    (Manager.Game as TheGame).PlayValidationSound();
                    journalOpen = false;
                    map.UnselectAll();
                }
                return;
            }
            if (touchManager.IsTapped(bar))
            {
                (Manager.Game as TheGame).PlayValidationSound();
                // The return stops the map from handling a touch on a screen that has just been
                // removed.
                Manager.RemoveScreen(this);
                return;
            }
            map.HandleInput(touchManager);
        }

        public override void Update(GameTime gameTime)
        {
            map.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = Manager.SpriteBatch;
            // The bar is drawn after the map so that it covers whatever the map draws at the top.
            map.Draw(gameTime, spriteBatch);
            spriteBatch.Draw(Configuration.PlainColor, bar, Configuration.MainColor);
            if (!journalOpen)
            {
                back.Draw(gameTime, spriteBatch);
                return;
            }
            journalBack.Draw(gameTime, spriteBatch);
            Rectangle page = new Rectangle(0, bar.Bottom, Manager.Viewport.Width, Manager.Viewport.Height - bar.Bottom);
            spriteBatch.Draw(Configuration.PlainColor, page, Configuration.DarkGrey * 0.95f);
            journalTitle.Draw(gameTime, spriteBatch);
            int margin = Configuration.ToRatio(40);
            int y = journalTitle.Bounds.Bottom + margin;
            if (journalPictures.Count == 0)
                journalEmpty.Draw(gameTime, spriteBatch);
            // The pictures two by two, each keeping its aspect ratio.
            int width = (page.Width - margin * 3) / 2;
            for (int i = 0; i < journalPictures.Count; i++)
            {
                Texture2D picture = journalPictures[i];
                // An 800×600 picture drawn 480 wide gets a height of 480 × 600 / 800 = 360.
                int height = width * picture.Height / picture.Width;
                spriteBatch.Draw(picture, new Rectangle(margin + (i % 2) * (width + margin), y, width, height), Color.White);
                // The row moves down after each right-hand picture, or after a lone last one, by
                // that picture's height plus the margin.
                if (i % 2 == 1 || i == journalPictures.Count - 1)
                    y += height + margin;
            }
        }
    }
}
