/*
 * Follows pictures through the story: a received picture stored with its map place and shown as
 * the desktop backdrop, a selfie taken on the camera screen as the answer to a choice, and the map
 * screen with its route, journals and zoom. Each test runs on the shared fixture game from Fresh,
 * reaches its point in the story with Play or StepUntil, and reads private fields by name to check
 * the screens.
 */
using System.Collections.Generic;
using System.Linq;
using EMMA.CameraScreen;
using EMMA.ConversationScreen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace EMMA.Tests
{
    [Collection("game")]
    public class PictureAndMapTests
    {
        private readonly GameFixture game;

        public PictureAndMapTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void AReceivedPictureIsStoredAtItsPlaceAndBecomesTheBackdrop()
        {
            game.Run(() =>
            {
                game.Fresh();
                ConversationScreen.ConversationScreen chat = game.NewConversation();
                game.StepUntil(() => game.Stored("0305").Contains("[picture alep]"));

                // GetSelfie returns a nullable value, and the picture's location 1 ties it to the
                // first place on the map.
                Selfie picture = game.Db.GetSelfie("alep").Value;
                Assert.Equal(1, picture.Location);
                Assert.True(picture.Downloaded);
                MessageManager messages = GameFixture.Field<MessageManager>(chat, "messages");
                Assert.Contains(GameFixture.Field<List<GameElement>>(messages, "children").Cast<DayOfMessages>()
                    .SelectMany(day => GameFixture.Field<List<GameElement>>(day, "children")), element => element is PictureMessageReceived);
                // The live background list of the game; its first texture is named after the
                // picture's selfie path.
                List<Texture2D> backdrop = GameFixture.Field<List<Texture2D>>(game.Game, "background");
                Assert.Equal("selfies/alep", backdrop[0].Name);

                // Two more pictures within the fade: a 4:3 one, narrower than the screen, is
                // cropped inside itself, and once the fade ends only the newest is left.
                chat.EmitImageReceived("lesbos");
                // The source rectangle for the new backdrop lies inside the texture's own bounds.
                Assert.True(backdrop[0].Bounds.Contains(GameFixture.Field<List<Rectangle>>(game.Game, "backgroundSource")[0]));
                chat.EmitImageReceived("alep");
                // Sixty frames of 100 ms, six seconds of game time, let the fade end.
                for (int i = 0; i < 60; i++)
                    game.Step();
                Assert.Equal("selfies/alep", Assert.Single(GameFixture.Field<List<Texture2D>>(game.Game, "background")).Name);

                // A restart forgets the pictures and clears the backdrop.
                game.Game.RestartStory();
                Assert.Empty(GameFixture.Field<List<Texture2D>>(game.Game, "background"));
            });
        }

        [Fact]
        public void TheCameraTakesAndSendsTheSelfieThatAnswersTheChoice()
        {
            game.Run(() =>
            {
                game.Fresh();
                ConversationScreen.ConversationScreen chat = game.NewConversation();
                // Choice index 0 here leads to the camera, and Play stops the moment the camera
                // screen is on top, with the choice still waiting.
                game.Play(chat, () => game.Top is CameraScreen.CameraScreen, 0);
                Assert.Equal(StoryState.Waiting, chat.Story.State);
                int choices = game.Db.AllChoices().Count;

                // The close arrow leaves the choice open.
                CameraScreenContainer container = GameFixture.Field<CameraScreenContainer>(game.Top, "container");
                // Taps wait until the container has slid fully in, with its Y at zero.
                game.StepUntil(() => container.Bounds.Y == 0);
                game.Tap(GameFixture.Field<PictureGameElement>(container, "cross").Bounds);
                Assert.Same(chat, game.Top);
                Assert.Equal(choices, game.Db.AllChoices().Count);

                // Send reopens the camera while the choice is still open.
                game.Tap(GameFixture.SendButton(chat));
                container = GameFixture.Field<CameraScreenContainer>(game.Top, "container");
                game.StepUntil(() => container.Bounds.Y == 0);
                CameraComposition composition = GameFixture.Field<CameraComposition>(container, "composition");
                // The first tap on the button takes and saves the composition but stores no
                // selfie; the second tap sends it and returns to the chat.
                game.Tap(GameFixture.Field<GameElement>(container, "button").Bounds);
                Assert.True(composition.IsSaved);
                Assert.Null(game.Db.GetSelfie("majd - mer"));
                game.Tap(GameFixture.Field<GameElement>(container, "button").Bounds);

                Assert.Same(chat, game.Top);
                // The sent selfie gets location 3 and the choice is recorded under the next key,
                // choices + 1, with index 0.
                Assert.Equal(3, game.Db.GetSelfie("majd - mer").Value.Location);
                Assert.Equal(0, game.Db.AllChoices()[(choices + 1).ToString()].Item2);
                game.StepUntil(() => game.Stored("0306").Contains("Majd = [picture majd - mer]"));
                // The sent selfie becomes the backdrop, sized to the viewport.
                Assert.Equal(game.Game.Viewport.Size, GameFixture.Field<List<Texture2D>>(game.Game, "background")[0].Bounds.Size);
            });
        }

        [Fact]
        public void TheMapShowsTheRouteTravelledAndEachPlacesJournal()
        {
            game.Run(() =>
            {
                game.Fresh();
                ConversationScreen.ConversationScreen chat = game.NewConversation();
                game.Play(chat, () => game.Stored("0306").Count > 2);
                Header header = GameFixture.Field<Header>(chat, "header");
                // The header glows once the story has reached the next day; opening the map clears
                // the glow.
                Assert.True(GameFixture.Field<bool>(header, "glowing"));

                game.Step();
                game.Tap(GameFixture.Field<PictureGameElement>(header, "mapButton").Bounds);
                MapScreen.MapScreen mapScreen = Assert.IsType<MapScreen.MapScreen>(game.Top);
                Assert.False(GameFixture.Field<bool>(header, "glowing"));
                // Path lists places 1, 2 and 3 in order; place 2 counts as visited and place 4
                // does not.
                Assert.Equal(new short[] { 1, 2, 3 }, mapScreen.Path);
                Assert.True(mapScreen.Visited(2));
                Assert.False(mapScreen.Visited(4));

                MapScreen.Map map = GameFixture.Field<MapScreen.Map>(mapScreen, "map");
                IList<Pair<short, PictureGameElement, TextGameElement>> places = GameFixture.Field<IList<Pair<short, PictureGameElement, TextGameElement>>>(map, "pointsOfInterest");
                Pair<short, PictureGameElement, TextGameElement> here = places.First(poi => poi.Item1 == 3);
                // Mytilène lies on the border of its tile: its marker stays while the next tile
                // scrolls out of view and back.
                game.Gesture(GestureType.FreeDrag, game.Game.Viewport.Center, new Vector2(300, 0));
                Assert.Contains(here, places);
                game.Gesture(GestureType.FreeDrag, game.Game.Viewport.Center, new Vector2(-300, 0));
                // Tapping a marker opens its journal with the place's title and, for this place,
                // no pictures; OpenJournal(1) shows the first place with its picture.
                game.Tap(here.Item2.Bounds);
                Assert.True(GameFixture.Field<bool>(mapScreen, "journalOpen"));
                Assert.Equal("Mytilène", GameFixture.Field<string>(GameFixture.Field<TextGameElement>(mapScreen, "journalTitle"), "text"));
                Assert.Empty(GameFixture.Field<List<Texture2D>>(mapScreen, "journalPictures"));
                mapScreen.OpenJournal(1);
                Assert.Equal("selfies/alep", GameFixture.Field<List<Texture2D>>(mapScreen, "journalPictures").Single().Name);

                Rectangle bar = GameFixture.Field<Rectangle>(mapScreen, "bar");
                // Tapping the bar closes the journal, and the map's animation must finish before
                // the zoom.
                game.Tap(bar);
                Assert.False(GameFixture.Field<bool>(mapScreen, "journalOpen"));
                game.StepUntil(() => GameFixture.Field<Animation>(map, "animation") == null);

                game.Tap(GameFixture.Field<PictureGameElement>(map, "zoomInButton").Bounds);
                game.StepUntil(() => GameFixture.Field<Animation>(map, "animation") == null);
                // Zooming in animates to a scale of 2.2, after which a drag moves the map location
                // by exactly the drag: (-80, -60).
                Assert.Equal(2.2f, GameFixture.Field<float>(map, "scale"));
                Point before = map.Location;
                game.Gesture(GestureType.FreeDrag, game.Game.Viewport.Center, new Vector2(-80, -60));
                Assert.Equal(before - new Point(80, 60), map.Location);

                // With the journal closed, tapping the bar leaves the map and returns to the chat.
                game.Tap(bar);
                Assert.Same(chat, game.Top);
            });
        }
    }
}
