/*
 * Holds shared enums, delegates, the achievement contract and helper functions. The regexes
 * recognise bracketed script commands, and the date and time helpers format through the current
 * language's formatters. Effect loading returns null for a missing effect, and the parameter
 * setters accept that null. Picture lookup splits selfies composed by the camera, whose names
 * contain a dash, from bundled pictures.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using EMMA.ConversationScreen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace EMMA
{
    enum NourState
    {
        Online, Busy, Away
    }

    enum StoryState
    {
        NotLoaded, Loaded, Running, Waiting, Done
    }

    delegate void VoidVoidDelegate();

    delegate void VoidTexture2DDelegate(Texture2D texture);

    interface IAchievementManager
    {
        void UnlockAchievement(Game game, int identifier);
        void ShowAchievements(Game game);
    }

    static class Utils
    {
        /// <summary>
        /// "[wait 2.5m]" gives the groups "wait", "2.5" and "m"; the unit is optional, so "[wait
        /// 3]" leaves the third group empty.
        /// </summary>
        public static readonly Regex WaitCmdCheck = new Regex(@"^\[(wait) (\d+(?:\.\d+)?)(s|m|h)?\]$");
        public static readonly Regex MusicCmdCheck = new Regex(@"^\[(music) (\w+)\]$");
        public static readonly Regex FakeCmdCheck = new Regex(@"^\[(fake) (\d+)\]$");
        /// <summary>
        /// "[tc 0314 9:05]" gives "03", "14", "9" and "05"; the four digits have the same shape as
        /// DayID's MMdd.
        /// </summary>
        public static readonly Regex TcCmdCheck = new Regex(@"^\[(tc) (\d{2})(\d{2}) (\d{1,2}):(\d{2})\]$");
        /// <summary>
        /// Matches empty lines and lines holding only whitespace.
        /// </summary>
        public static readonly Regex EmptyMessageCheck = new Regex(@"^\s*$");
        /// <summary>
        /// The accepted words match the NourState members in lower case.
        /// </summary>
        public static readonly Regex StatusCmdCheck = new Regex(@"^\[(status) (online|busy|away)\]$");
        public static readonly Regex PictureCmdCheck = new Regex(@"^\[(picture) (.+)\]$");
        /// <summary>
        /// Case-sensitive, so only the upper-case command word matches.
        /// </summary>
        public static readonly Regex VocalCmdCheck = new Regex(@"^\[(VOCAL) (.+)\]$");
        public const string MusicStopCmd = "stop";
        public const string MusicEvolveCmd = "evolve";
        public static readonly int[] NotificationIDs = { 1, 2 };

        public static string DateString(DateTime date)
        {
            // The language's format gets the day number as {0} and the month name from Constants
            // as {1}.
            return string.Format(Configuration.DateFormatter[Configuration.CurrentLanguage], date.Day, Constants.GetMonth(date.Month));
        }

        /// <summary>
        /// In the current language's clock format; Database parses stored times with the same
        /// format.
        /// </summary>
        public static string TimeString(DateTime date)
        {
            return date.ToString(Configuration.TimeFormatter[Configuration.CurrentLanguage], CultureInfo.InvariantCulture);
        }

        public static string DayID(DateTime date)
        {
            // For example, 14 March gives "0314".
            return date.ToString("MMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The scale that draws the sprite fonts, built at Configuration.SpriteFontSize, at a size
        /// in pixels.
        /// </summary>
        public static float GetFontScale(int fontSize)
        {
            // For example, a 24-pixel size with a 32-pixel sprite font gives a scale of 0.75.
            return fontSize / (float)Configuration.SpriteFontSize;
        }

        /// <summary>
        /// Null when the effect was not built (effects need Windows to build); SpriteBatch then
        /// uses its default effect.
        /// </summary>
        public static Effect LoadEffect(ContentManager content, string name)
        {
            try
            {
                return content.Load<Effect>(name);
            }
            catch (ContentLoadException)
            {
                return null;
            }
        }

        public static Effect SetEffectParameter(Effect effect, string parameter, float value)
        {
            // Does nothing if the effect is null or lacks the parameter; returning the effect lets
            // calls chain on LoadEffect's result.
            effect?.Parameters[parameter]?.SetValue(value);
            return effect;
        }

        public static Effect SetEffectParameter(Effect effect, string parameter, Vector2 value)
        {
            effect?.Parameters[parameter]?.SetValue(value);
            return effect;
        }

        public static string PadTimeComponent(int component)
        {
            // Pads to at least two digits: 7 gives "07", while 123 stays "123".
            return component.ToString("00", CultureInfo.InvariantCulture);
        }

        public static Message.Direction WhatDirIsThis(string message)
        {
            // A line whose first word, after optional whitespace, is the regex's speaker name
            // followed by "=" is sent; every other line is received.
            return Regex.IsMatch(message, @"^\s*Majd\s*=") ? Message.Direction.Sent : Message.Direction.Received;
        }

        /// <summary>
        /// A picture name with a dash is a selfie composed by the camera ("foreground -
        /// background"), rendered from its database entry; any other name is the received picture
        /// selfies/name.
        /// </summary>
        public static Texture2D GetPicture(Game game, string name, VoidTexture2DDelegate onLoaded)
        {
            Texture2D texture = name.Contains("-")
                ? CameraScreen.CameraComposition.GetFromDatabase(game, name, name)
                : game.Content.Load<Texture2D>($"selfies/{name}");
            // The callback runs at once with the texture, before the method returns.
            onLoaded?.Invoke(texture);
            return texture;
        }

        public static Rectangle GetSourceFor(string name, Game game)
        {
            // Composed selfies use the whole viewport size of TheGame as their source; other names
            // load the texture to read its bounds.
            if (name.Contains("-"))
                return new Rectangle(Point.Zero, (game as TheGame).Viewport.Size);
            return game.Content.Load<Texture2D>($"selfies/{name}").Bounds;
        }
    }
}
