/*
 * Serves localized strings by key from a lazily created singleton that reads a JSON table for the
 * current language. Get notices when Configuration.CurrentLanguage no longer has a loaded table,
 * drops every loaded table and loads the new one. It then shortens two option labels when the
 * large font size is active. The GetOnOff and GetMonth helpers build their results on top of Get.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Json;

namespace EMMA
{
    class Constants
    {
        /// <summary>
        /// Keys of Configuration.Fonts.
        /// </summary>
        public static class Fonts
        {
            public const string Message = "message";
        }

        private static Constants instance;
        private Dictionary<string, Dictionary<string, string>> constants;

        private Constants()
        {
            constants = new Dictionary<string, Dictionary<string, string>>();
            loadNewLanguage(Configuration.CurrentLanguage);
        }

        /// <summary>
        /// The file is opened before the table is added, so when the file is missing the exception
        /// is swallowed and no entry is added. Every later Get then retries the load.
        /// </summary>
        private void loadNewLanguage(string language)
        {
            try
            {
                using StreamReader reader = new StreamReader(TitleContainer.OpenStream($"Content/constants/constants-{language}.json"));
                JsonValue json = JsonValue.Load(reader);
                constants[language] = new Dictionary<string, string>();

                if (json.JsonType == JsonType.Object)
                {
                    JsonObject jobject = json as JsonObject;

                    foreach (string key in jobject.Keys)
                    {
                        // Non-string values are skipped. ToString gives the value JSON-quoted, so
                        // the quotes are trimmed and only the escaped quote and \n sequences are
                        // turned back into characters. For example, "a\nb" becomes a, a newline,
                        // then b.
                        if (jobject[key].JsonType == JsonType.String)
                            constants[language][key] = jobject[key].ToString().Trim('"').Replace("\\\"", "\"").Replace("\\n", Environment.NewLine);
                    }
                }
            }
            catch (FileNotFoundException) { }
        }

        public static string Get(string key)
        {
            // An empty key returns at once, before any file is loaded.
            if (key.Length == 0)
                return "";

            if (instance == null)
                instance = new Constants();

            if (! instance.constants.ContainsKey(Configuration.CurrentLanguage))
            {
                // Clearing first means only one language table is held at a time.
                instance.constants.Clear();
                instance.loadNewLanguage(Configuration.CurrentLanguage);
            }

            // A key missing from the table throws KeyNotFoundException.
            string value = instance.constants[Configuration.CurrentLanguage][key];

            if (Configuration.FontSize == Configuration.FontSizes.Large)
            {
                // For the rating label, only the text before the first space is kept, so that
                // value must contain a space.
                if (key == "options-vibration")
                    value = "Vibr.";
                else if (key == "options-rating")
                    value = value.Substring(0, value.IndexOf(" "));
            }

            return value;
        }

        public static string GetOnOff(string key, bool onoff, string separator = " ")
        {
            // For example, GetOnOff("options-vibration", true) joins that label, a space, and the
            // text stored under "options-on".
            return $"{Get(key)}{separator}{Get(onoff ? "options-on" : "options-off")}";
        }

        public static string GetMonth(int month)
        {
            return GetMonth(Utils.PadTimeComponent(month));
        }

        public static string GetMonth(string month)
        {
            // Strings that are not two characters long are parsed with int.Parse, which throws
            // FormatException on non-digits, and are sent back through the int overload. The
            // lookup key has the form "month-03".
            if (month.Length != 2)
                return GetMonth(int.Parse(month));

            return Constants.Get($"month-{month}");
        }

        /// <summary>
        /// U+00A0 is the Unicode no-break space.
        /// </summary>
        public static string NonBreakingSpace { get { return char.ConvertFromUtf32(0xA0); } }
    }
}
