/*
 * Holds the program's shared settings in static fields that other code reads and changes directly.
 * These are the current font size, language, colours, speeds and sound switches, with per-size
 * font tables and per-language time and date formats. Font sizes are looked up in two steps, first
 * by the current FontSizes value and then by a string key. Screen scaling goes through the
 * ToRatio_ delegate, so that delegate must be assigned before any ToRatio overload is called.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace EMMA
{
    static class Configuration
    {
        /// <summary>
        /// Looks up the table for the current FontSize, then the key within it, so each key must
        /// exist in both size tables or a KeyNotFoundException is thrown. For example, with
        /// FontSize set to Large, "message" gives 61.
        /// </summary>
        public static int GetFontSize(string key)
        {
            return Fonts[FontSize][key];
        }

        public enum FontSizes
        {
            Small,
            Large
        }

        /// <summary>
        /// The underlying values are ratios to one another: Normal is twice Slow, and Quick is
        /// twice Normal.
        /// </summary>
        public enum SpeedType
        {
            Normal = 2,
            Slow = 1,
            Quick = 4
        }

        public static Texture2D PlainColor;
        public static Texture2D[] MessageMasks;
        /// <summary>
        /// Called with a null ToRatio_ throws NullReferenceException, so the delegate has to be set
        /// at startup.
        /// </summary>
        public delegate decimal ToRatioDelegate(decimal x);
        public static ToRatioDelegate ToRatio_;

        public static decimal ToRatio(decimal x)
        {
            return ToRatio_(x);
        }

        /// <summary>
        /// Each coordinate goes through the int overload, so each is truncated separately.
        /// </summary>
        public static Point ToRatio(Point p)
        {
            return new Point(ToRatio(p.X), ToRatio(p.Y));
        }

        /// <summary>
        /// The int widens to decimal and the decimal result is truncated toward zero. For example,
        /// a delegate result of 12.7 gives 12.
        /// </summary>
        public static int ToRatio(int x)
        {
            return (int) ToRatio_(x);
        }

        public static Color DarkGrey = new Color(60, 60, 60);
        public static Color FooterGrey = new Color(92, 92, 90);
        public static Color Grey = new Color(145, 145, 145);
        public static Color LightGrey = new Color(191, 191, 191);
        public static Color LightLightGrey = new Color(226, 226, 226);

        /// <summary>
        /// Color is a struct, so this copies DarkGrey's value at startup; later changes to DarkGrey
        /// do not reach MainColor.
        /// </summary>
        public static Color MainColor = DarkGrey;
        public static Color BackgroundColor = new Color(242, 242, 242);

        public static Color NourColor = new Color(245, 228, 206);
        public static Color MajdColor = Color.White;

        /// <summary>
        /// The flip of a corner mask for each corner, in the order top-left, top-right,
        /// bottom-right, bottom-left.
        /// </summary>
        public static SpriteEffects[] MaskEffects = {SpriteEffects.None, SpriteEffects.FlipHorizontally,
            SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically, SpriteEffects.FlipVertically};

        public static int ActiveFont = 0;
        public static int SpriteFontSize = 44;

        public static FontSizes FontSize = FontSizes.Small;

        /// <summary>
        /// Both size tables carry the same eleven keys. Large only raises the message, intro, time,
        /// date and options-button sizes.
        /// </summary>
        public static Dictionary<FontSizes, Dictionary<string, int>> Fonts = new Dictionary<FontSizes, Dictionary<string, int>>
        {
            { FontSizes.Small, new Dictionary<string, int>
                {
                    { "header.name", 54 },
                    { "header.status", 41 },
                    { "message", 40 },
                    { "message.intro", 41 },
                    { "message.time", 26 },
                    { "message.date", 26 },
                    { "options.title", 41 },
                    { "options.explanation", 35 },
                    { "options.button", 40 },
                    { "credits", 35 },
                    { "close", 40 }
                }
            },
            { FontSizes.Large, new Dictionary<string, int>
                {
                    { "header.name", 54 },
                    { "header.status", 41 },
                    { "message", 61 },
                    { "message.intro", 63 },
                    { "message.time", 40 },
                    { "message.date", 40 },
                    { "options.title", 41 },
                    { "options.explanation", 35 },
                    { "options.button", 55 },
                    { "credits", 35 },
                    { "close", 40 }
                }
            },
        };

        public static string[] Languages = {"fr", "en", "de", "es", "it"};
        /// <summary>
        /// Defaults to the first entry of Languages, and the formatter tables below are keyed by
        /// the same entries.
        /// </summary>
        public static string CurrentLanguage = Languages[0];
        /// <summary>
        /// These are .NET custom DateTime formats: "HH" is a 24-hour clock, while "hh" with "tt" is
        /// a 12-hour clock with an AM/PM designator.
        /// </summary>
        public static Dictionary<string, string> TimeFormatter = new Dictionary<string, string>
        {
            { Languages[0], "HH:mm" },
            { Languages[1], "hh:mm tt" },
            { Languages[2], "HH:mm" },
            { Languages[3], "HH:mm" },
            { Languages[4], "HH:mm" },
        };
        /// <summary>
        /// These are composite format strings; the English entry puts argument {1} before {0}, and
        /// every other language keeps {0} first.
        /// </summary>
        public static Dictionary<string, string> DateFormatter = new Dictionary<string, string>
        {
            { Languages[0], "{0} {1}" },
            { Languages[1], "{1} {0}" },
            { Languages[2], "{0} {1}" },
            { Languages[3], "{0} {1}" },
            { Languages[4], "{0} {1}" },
        };

        public const bool DisableMidwayRestart = true;

        /// <summary>
        /// Both speed settings start from enum values whose numbers are their relative rates.
        /// </summary>
        public static SpeedType Time = SpeedType.Quick;
        public static SpeedType Speed = SpeedType.Normal;
        public static bool Sound = true;
        public static bool Music = true;
        public static bool Vibration = true;
    }
}
