/*
 * Holds the two persisted records, a game save and a selfie, as structs. Save reads its fields
 * from named JSON properties, while the first Selfie constructor reads them by position from a
 * JSON array.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json.Linq;
using System;

namespace EMMA
{
    struct Save
    {
        public string InkSave;
        public NourState NourState;
        public DateTime Time;
        public long PausedAt;
        public long TimeElapsed;
        public string LastChoicePath;
        public int PostChoiceMessageNumber;
        public int LastMessageID;

        /// <summary>
        /// Every short key must be present and hold a value that converts to its field's type. "d"
        /// is a DateTime tick count, and "nstt" is the NourState value stored as an integer.
        /// </summary>
        public Save(JToken s)
        {
            InkSave = (string) s["ctnt"];
            NourState = (NourState) (int) s["nstt"];
            Time = new DateTime((long) s["d"]);
            PausedAt = (long) s["pa"];
            TimeElapsed = (long) s["te"];
            LastChoicePath = (string) s["lstc"];
            PostChoiceMessageNumber = (int) s["nm"];
            LastMessageID = (int) s["lmid"];
        }
    }

    struct Selfie
    {
        public string Name;
        public int Location;
        public float Rotation;
        public float Translation;
        public Vector2 Blur;
        public bool Downloaded;

        /// <summary>
        /// Element 0 is not read. Blur takes element 6 as X and element 5 as Y, and Downloaded is
        /// true only when element 7 is exactly 1.
        /// </summary>
        public Selfie(JArray s)
        {
            Name = (string)s[1];
            Location = (int)s[2];
            Rotation = (float) s[3];
            Translation = (float)s[4];
            Blur = new Vector2((float)s[6], (float)s[5]);
            Downloaded = (int) s[7] == 1;
        }

        public Selfie(string name, int location, float rotation, float translation, Vector2 blur, bool downloaded)
        {
            Name = name;
            Location = location;
            Rotation = rotation;
            Translation = translation;
            Blur = blur;
            Downloaded = downloaded;
        }
    }
}
