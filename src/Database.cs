/*
 * Keeps the game's persistent state as JSON files in a folder under the user's application-data
 * directory: configuration, saves per language, a list of message days with one file per day,
 * choices, selfies and travelled paths. Every database property re-reads or rewrites its whole
 * file on each access, so methods load a token, change it and assign it back. The one in-memory
 * state is messageCache, the currently loaded day. Methods that read messages first make sure the
 * wanted day is cached. The instance comes from GetDB, which builds it lazily on first call.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;

namespace EMMA
{
    class Database
    {
        /// <summary>
        /// Nour's status in the conversation; NOT_SET until the story or a save sets it.
        /// </summary>
        public enum NOUR_STATE
        {
            NOT_SET, ONLINE, BUSY, AWAY
        }

        private string folderDBPath;
        private const string configurationDBName = "cn", saveDBName = "sv", messageDBName = "m", choiceDBName = "c",
            selfieDBName = "s", pathDBName = "p";
        /// <summary>
        /// For the choice, selfie, path and message files, the JSON root holds an array under a key
        /// equal to the file's base name. The getters and setters below unwrap and rewrap that key.
        /// </summary>
        private string configurationDBPath, messageDBPath, saveDBPath, choiceDBPath, selfieDBPath, pathDBPath;
        private static Database instance;
        /// <summary>
        /// Holds the cached day key, that day file's full JSON object and that file's path.
        /// writeCache persists Item2 to Item3.
        /// </summary>
        private Tuple<string, JToken, string> messageCache;

        private Database()
        {
            // SpecialFolderOption.Create asks the system to create the application-data folder if
            // it is missing, before the subfolder check below.
            folderDBPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "BmmL");
            if (!Directory.Exists(folderDBPath))
                Directory.CreateDirectory(folderDBPath);

            configurationDBPath = Path.Combine(folderDBPath, $"{configurationDBName}.save");
            if (!File.Exists(configurationDBPath))
                write(configurationDBPath, new JObject());

            saveDBPath = Path.Combine(folderDBPath, $"{saveDBName}.save");
            if (!File.Exists(saveDBPath))
                write(saveDBPath, new JObject());

            messageDBPath = Path.Combine(folderDBPath, $"{messageDBName}.save");
            if (!File.Exists(messageDBPath))
                write(messageDBPath,
                    JObject.FromObject(new { m = new JArray() }));

            choiceDBPath = Path.Combine(folderDBPath, $"{choiceDBName}.save");
            if (!File.Exists(choiceDBPath))
                write(choiceDBPath,
                    JObject.FromObject(new { c = new JArray() }));

            selfieDBPath = Path.Combine(folderDBPath, $"{selfieDBName}.save");
            if (!File.Exists(selfieDBPath))
                write(selfieDBPath,
                    JObject.FromObject(new { s = new JArray() }));

            pathDBPath = Path.Combine(folderDBPath, $"{pathDBName}.save");
            if (!File.Exists(pathDBPath))
                write(pathDBPath,
                    JObject.FromObject(new { p = new JArray() }));

            // A missing language setting is not an error on first run. GetConfiguration throws
            // KeyNotFoundException, which leaves Configuration.CurrentLanguage unchanged.
            try {
                Configuration.CurrentLanguage = GetConfiguration("current-language");
            } catch (KeyNotFoundException) { }

            // Must run after the message files exist: it loads, or registers and creates, the day
            // of the newest stored message.
            cacheMessages(GetCurrentDate().ToString("MMdd"));
            GetCurrentSave();
        }

        public static Database GetDB()
        {
            if (instance == null)
                instance = new Database();

            return instance;
        }

        private JObject read(string DBPath)
        {
            return JObject.Parse(File.ReadAllText(DBPath));
        }

        private void write(string DBPath, JToken o)
        {
            File.WriteAllText(DBPath, o.ToString(Formatting.None));
        }

        /// <summary>
        /// Each get parses the file again and each set overwrites it, so a change only persists
        /// once the modified token is assigned back.
        /// </summary>
        private JToken configurationDB
        {
            get { return read(configurationDBPath); }
            set { write(configurationDBPath, value); }
        }

        private JToken saveDB
        {
            get { return read(saveDBPath); }
            set { write(saveDBPath, value); }
        }

        private JToken choiceDB
        {
            get { return read(choiceDBPath)[choiceDBName]; }
            set { write(choiceDBPath, JObject.FromObject(new Dictionary<string, JToken> { { choiceDBName, value } })); }
        }

        private JToken selfieDB
        {
            get { return read(selfieDBPath)[selfieDBName]; }
            set { write(selfieDBPath, JObject.FromObject(new Dictionary<string, JToken> { { selfieDBName, value } })); }
        }

        private JToken pathDB
        {
            get { return read(pathDBPath)[pathDBName]; }
            set { write(pathDBPath, JObject.FromObject(new Dictionary<string, JToken> { { pathDBName, value } })); }
        }

        private JToken messageDB
        {
            get { return read(messageDBPath)[messageDBName]; }
            set { write(messageDBPath, JObject.FromObject(new Dictionary<string, JToken> { { messageDBName, value } })); }
        }

        /// <summary>
        /// Uses CleanMessages rather than clearing messageDB directly, so the per-day message files
        /// are deleted as well.
        /// </summary>
        public void Reset()
        {
            saveDB = new JObject();
            CleanMessages();
            choiceDB = new JArray();
            CleanSelfies();
            pathDB = new JArray();
        }

        /// <summary>
        /// Finds the day file by inserting the day key before ".save" in the index path. For
        /// example, day "0305" maps to m0305.save. A day without a file is appended to the day
        /// index and given an empty {"m": []} file, so every cached day ends up registered and on
        /// disk.
        /// </summary>
        private void cacheMessages(string day)
        {
            var dayMessageDBPath = messageDBPath.Replace(".save", $"{day}.save");

            if (File.Exists(dayMessageDBPath))
            {
                messageCache = new Tuple<string, JToken, string>(day, read(dayMessageDBPath), dayMessageDBPath);
            } else
            {
                var o = messageDB;
                ((JArray)o).Add(new JValue(day));
                messageDB = o;

                messageCache =
                new Tuple<string, JToken, string>
                (
                day,
                JObject.FromObject(new { m = new JArray() }),
                dayMessageDBPath
                );

                writeCache();
            }
        }

        private void writeCache()
        {
            write(messageCache.Item3, messageCache.Item2);
        }

        public string GetConfiguration(string key)
        {
            // A missing key and a null value both cast to null, and both throw.
            string value = (string)configurationDB[key];
            if (value == default(string))
                throw new KeyNotFoundException();
            return value;
        }

        public void SetConfiguration(string key, string value)
        {
            var o = configurationDB;
            o[key] = value;
            configurationDB = o;
        }

        public Save? GetCurrentSave(string language = null)
        {
            // Entry 0 of the language's array is the current save. It returns null when the
            // language has no array or the array is empty.
            var o = saveDB[language ?? Configuration.CurrentLanguage]?.FirstOrDefault();
            if (o != null)
                return new Save(o);
            else
                return null;
        }

        public Save? GetFirstSaveAtLocation(int locationID)
        {
            var a = saveDB[Configuration.CurrentLanguage];
            if (a == null)
                return null;

            // Matches by substring on the serialized story state, so the text must contain
            // "location":N with no space. Entry id 0, the current save, is never returned, and the
            // first match wins.
            var o = a.FirstOrDefault(_sv => (int)_sv["id"] != 0 && ((string)_sv["ctnt"]).Contains($"\"location\":{locationID}"));
            if (o != default(JToken))
                return new Save(o);
            else
                return null;
        }

        /// <summary>
        /// New saves are appended with id equal to the array length. For example, with 3 entries
        /// the new one gets id 3. Otherwise the first entry is overwritten, so entry 0 always holds
        /// the current state. A language with no array yet gets one whose single entry has id 0.
        /// </summary>
        public void Save(Save save, bool isNew = false)
        {
            var a = saveDB;
            var o = JObject.FromObject(new
            {
                id = 0,
                ctnt = save.InkSave,
                nstt = (int)save.NourState,
                d = save.Time.Ticks,
                pa = save.PausedAt,
                te = save.TimeElapsed,
                lstc = save.LastChoicePath,
                nm = save.PostChoiceMessageNumber,
                lmid = save.LastMessageID
            });

            if (a[Configuration.CurrentLanguage] == null)
            {
                a[Configuration.CurrentLanguage] = new JArray(o);
            }
            else
            {
                var save_a = (JArray)a[Configuration.CurrentLanguage];
                if (isNew || save_a.Count == 0)
                {
                    o["id"] = save_a.Count;
                    save_a.Add(o);
                }
                else
                {
                    save_a.First.Replace(o);
                }
            }

            saveDB = a;
        }

        /// <summary>
        /// Returns an empty list for a day that is not in the index, and does not create or
        /// register it. Each stored entry is [id, content, day, time]. Position 2 is skipped
        /// because the caller already knows the day.
        /// </summary>
        public IList<IDictionary<string, string>> GetMessagesForDay(string day)
        {
            if (day != messageCache.Item1)
            {
                if (messageDB.Select(_m => (string)_m).Contains(day))
                    cacheMessages(day);
                else
                    return new List<IDictionary<string, string>>();
            }

            return
                messageCache.Item2[messageDBName]
                .Select(_m => new Dictionary<string, string>() {
                    { "ID", (string)_m[0] },
                    { "Content", (string)_m[1] },
                    { "Time", (string)_m[3] } }
                    as IDictionary<string, string>)
                .ToList();
        }

        /// <summary>
        /// Neighbours are looked up only inside the given day's array. The first message has no
        /// previous neighbour and the last has no next one, so both cases return null, as do an
        /// unknown day or id.
        /// </summary>
        private IDictionary<string, string> getMessageBeforeOrAfter(int id, string day, bool isBefore)
        {
            if (messageDB.Select(_m => (string)_m).Contains(day))
            {
                if (messageCache.Item1 != day)
                    cacheMessages(day);
                var o = messageCache.Item2[messageDBName].FirstOrDefault(_m => (int)_m[0] == id);
                if (o != default(JToken))
                {
                    o = isBefore ? o.Previous : o.Next;
                    if (o != default(JToken))
                        return new Dictionary<string, string>() {
                                        { "ID", (string)o[0] },
                                        { "Content", (string)o[1] },
                                        { "Time", (string)o[3] }
                                    };
                }
            }
            return null;
        }

        public IDictionary<string, string> GetMessageBefore(int id, string day)
        {
            return getMessageBeforeOrAfter(id, day, true);
        }

        public IDictionary<string, string> GetMessageAfter(int id, string day)
        {
            return getMessageBeforeOrAfter(id, day, false);
        }

        /// <summary>
        /// Looks only at the final message of the last registered day. It returns it as a one-item
        /// list when its content contains "VOCAL", and returns an empty list otherwise.
        /// </summary>
        public IList<IDictionary<string, string>> GetEpilogues()
        {
            var lastDay = (string)messageDB.Last;
            if (messageCache.Item1 != lastDay)
                cacheMessages(lastDay);

            if (messageCache.Item2[messageDBName].Last != default(JToken))
                if (((string)messageCache.Item2[messageDBName].Last[1]).Contains("VOCAL"))
                    return new List<IDictionary<string, string>>() { new Dictionary<string, string>() {
                                        { "ID", (string)messageCache.Item2[messageDBName].Last[0] },
                                        { "Content", (string)messageCache.Item2[messageDBName].Last[1] },
                                        { "Time", (string)messageCache.Item2[messageDBName].Last[3] }
                                    } };

            return new List<IDictionary<string, string>>() { };
        }

        public int AddMessage(string content, string day, string time)
        {
            // Ids run on across days. The next id is taken from the last message of the last
            // registered day, not of the target day. For example, if that message has id 41, the
            // new message gets 42.
            var lastDay = (string)messageDB.Last;
            if (messageCache.Item1 != lastDay)
                cacheMessages(lastDay);
            var id = messageCache.Item2[messageDBName].Last != default(JToken) ?
                (int)messageCache.Item2[messageDBName].Last[0] + 1 : 0;

            // Switching to the target day may register it and create its file. The message is then
            // appended there and the day file is rewritten.
            if (messageCache.Item1 != day)
                cacheMessages(day);
            ((JArray)messageCache.Item2[messageDBName]).Add(new JArray { id, content, day, time });
            writeCache();

            return id;
        }

        public IDictionary<string, Tuple<int, int>> AllChoices()
        {
            // Maps each path to (index, choice). AddChoice stores each path only once, so
            // ToDictionary sees no duplicate keys.
            return choiceDB.ToDictionary(_c => (string)_c[2], _c => new Tuple<int, int>((int)_c[0], (int)_c[1]));
        }

        public void AddChoice(int choice, string path)
        {
            // A path that is already recorded keeps its first choice. A new entry's first element
            // is its position in the array.
            var j = (JArray)choiceDB;
            if (j.FirstOrDefault(_c => (string)_c[2] == path) == default(JToken))
            {
                j.Add(new JArray { j.Count, choice, path });
                choiceDB = j;
            }
        }

        /// <summary>
        /// Returns the most recently added selfie, or null when none are stored.
        /// </summary>
        public Selfie? GetSelfie()
        {
            var s = (JArray)selfieDB.LastOrDefault();
            if (s != default(JToken))
                return new Selfie(s);
            else
                return null;
        }

        public Selfie? GetLastDownloadedSelfie()
        {
            // Position 7 is the downloaded flag, stored as 1 or 0.
            var s = (JArray)selfieDB.LastOrDefault(_s => (int)((JArray)_s)[7] == 1);
            if (s != default(JToken))
                return new Selfie(s);
            else
                return null;
        }

        public Selfie? GetSelfie(string name)
        {
            var s = (JArray)selfieDB.FirstOrDefault(_s => (string)((JArray)_s)[1] == name);
            if (s != default(JToken))
                return new Selfie(s);
            else
                return null;
        }

        public IList<Selfie> GetSelfiesAtLocation(int locationID)
        {
            return selfieDB.Where(_s => (int)_s[2] == locationID)
                .Select(_s => (JArray)_s)
                .Select(_s => new Selfie(_s))
                .ToList();
        }

        /// <summary>
        /// Names are unique: a selfie whose name already exists is ignored. Entries are positional
        /// arrays, and Blur.Y is stored before Blur.X, so every reader must use these same
        /// positions.
        /// </summary>
        public void AddSelfie(Selfie selfie)
        {
            if (GetSelfie(selfie.Name) == null)
            {
                var s = (JArray)selfieDB;
                s.Add(new JArray { s.Count,
                    selfie.Name,
                    selfie.Location,
                    selfie.Rotation, selfie.Translation, selfie.Blur.Y, selfie.Blur.X,
                    selfie.Downloaded ? 1 : 0 });
                selfieDB = s;
            }
        }

        public void AddSelfie(string name, int location, float rotation, float translation, Vector2 blur, bool downloaded)
        {
            AddSelfie(new Selfie(name, location, rotation, translation, blur, downloaded));
        }

        public void DownloadSelfie(string name)
        {
            var s = (JArray)selfieDB;
            var _s = (JArray)s.FirstOrDefault(__s => (string)((JArray)__s)[1] == name);
            if (_s != null)
            {
                // Uses the entry's stored index as its array position. This holds because entries
                // are only appended with the current count and only ever cleared all at once.
                s[(int)_s[0]][7] = 1;
                selfieDB = s;
            }
        }

        public IList<Tuple<int, int>> GetPaths()
        {
            return pathDB.Select(_p => new Tuple<int, int>((int)_p[1], (int)_p[2])).ToList();
        }

        /// <summary>
        /// With no origin given, the path starts at the destination of the last recorded path, or
        /// at -1 when none exist. For example, if the last path is [2, 5, 7], AddPath(9) appends
        /// [3, 7, 9]. Self-loops and repeated origin/destination pairs are not stored.
        /// </summary>
        public void AddPath(int destination, int? origin = default(int?))
        {
            var path = (JArray)pathDB;

            if (origin == default(int?))
                origin = path.HasValues ? (int)path.Last()[2] : -1;

            if (destination == origin)
                return;

            var existingPath = path.FirstOrDefault(_p => (int)_p[1] == origin && (int)_p[2] == destination);
            if (existingPath == default(JToken))
            {
                path.Add(new JArray { path.Count, origin, destination });
                pathDB = path;
            }
        }

        /// <summary>
        /// Keeps the history up to the first path that arrives at locationID and drops every later
        /// path. For example, if that path has index 2, the entries with indices 3 and 4 go. Later
        /// entries are then numbered from the new count again. Nothing changes when no path reaches
        /// the location.
        /// </summary>
        public void CleanPathsAfter(int locationID)
        {
            var pathdb = (JArray)pathDB;
            int? idx = (int?)pathdb.FirstOrDefault(_p => (int)_p[2] == locationID)?[0];
            if (idx != default(int?))
            {
                pathdb.Where(_s => (int)_s[0] > idx).ToList().ForEach(_s => pathdb.Remove(_s));
                pathDB = pathdb;
            }
        }
        public IList<DateTime> GetDates()
        {
            // Day keys are stored as "MMdd" only. A fixed year is prefixed so that each key parses
            // into a full DateTime.
            return messageDB.Select(_m => DateTime.ParseExact($"2016 {(string)_m}", $"yyyy MMdd", CultureInfo.InvariantCulture)).ToList();
        }

        public DateTime GetCurrentDate(string lang = null)
        {
            var d = (string)messageDB.Last;
            // The null check lets the constructor call this before any day has been cached.
            if (messageCache == null || messageCache.Item1 != d)
                cacheMessages(d);

            var m = messageCache.Item2[messageDBName].LastOrDefault();
            // The time string is parsed with the time format configured for the current language,
            // so it must match the format the message was stored in.
            if (m != default(JToken))
                return DateTime.ParseExact($"2016 {(string)m[2]} {(string)m[3]}", $"yyyy MMdd {Configuration.TimeFormatter[Configuration.CurrentLanguage]}", CultureInfo.InvariantCulture);
            
            // Fallback when the newest day holds no messages.
            return new DateTime(2016, 3, 4, 9, 25, 0);
        }

        /// <summary>
        /// Empties the saves of the given language only. Saves of other languages are kept.
        /// </summary>
        public void CleanLang(string lang)
        {
            var o = saveDB;
            o[lang] = new JArray();
            saveDB = o;
        }

        public void CleanMessages()
        {
            foreach (string day in messageDB.Select(_m => (string)_m))
            {
                var dayMessagesPath = messageDBPath.Replace(".save", $"{day}.save");
                if (File.Exists(dayMessagesPath))
                    File.Delete(dayMessagesPath);
            }
            messageDB = new JArray();
            // Re-caches the day that GetCurrentDate now reports. With no messages left, this is
            // its fixed fallback date, so a cached day still exists after the clean.
            cacheMessages(GetCurrentDate().ToString("MMdd"));
        }

        public void CleanSelfies()
        {
            selfieDB = new JArray();
        }

        public void CleanSavesAfter(DateTime Time, string lang)
        {
        }

        public void CleanMessagesAfter(int ID)
        {
        }

        public void CleanChoicesAfter(string path)
        {
        }
    }
}
