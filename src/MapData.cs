/*
 * Loads map data once from a JSON content file into a lazily created singleton, and gives static
 * access to it. Points of interest and "other" points map a short id to a (short, uint, uint)
 * tuple. A path is either such a tuple or a list of other path keys, which Get(string) resolves
 * recursively into one merged dictionary. Unload clears the tables and drops the instance, so the
 * next access reads the file again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Json;
using System.Linq;

namespace EMMA
{
    class MapData
    {
        static MapData instance;
        /// <summary>
        /// The tuple layout is the same throughout: a short followed by two uints, parsed from the
        /// first three array elements.
        /// </summary>
        IDictionary<short, Tuple<short, uint, uint>> points, others;
        IDictionary<string, Tuple<short, uint, uint>> paths;
        IDictionary<string, string[]> compositePaths;

        /// <summary>
        /// The first access triggers the file load, as with every other public member.
        /// </summary>
        public static IDictionary<short, Tuple<short, uint, uint>> Others
        {
            get
            {
                if (instance == null)
                    instance = new MapData();

                return instance.others;
            }
        }

        MapData()
        {
            // The tables are created before loading, so a missing file or a missing section leaves
            // an empty table rather than null.
            points = new Dictionary<short, Tuple<short, uint, uint>>();
            paths = new Dictionary<string, Tuple<short, uint, uint>>();
            compositePaths = new Dictionary<string, string[]>();
            others = new Dictionary<short, Tuple<short, uint, uint>>();

            try
            {
                using StreamReader reader = new StreamReader(Microsoft.Xna.Framework.TitleContainer.OpenStream("Content/constants/map.json"));
                JsonValue json = JsonValue.Load(reader);

                if (json.JsonType == JsonType.Object)
                {
                    if (json.ContainsKey("POI") && json["POI"].JsonType == JsonType.Object)
                    {
                        points = buildMapPointDictionaryFromJsonObject(json["POI"] as JsonObject);
                    }

                    if (json.ContainsKey("Path") && json["Path"].JsonType == JsonType.Object)
                    {
                        JsonObject jpaths = json["Path"] as JsonObject;

                        foreach (string key in jpaths.Keys)
                        {
                            if (jpaths[key].JsonType == JsonType.Array)
                            {
                                JsonArray jpath = jpaths[key] as JsonArray;

                                // An array whose first element is a number is read as a direct
                                // path and must hold at least three elements. Any other array is
                                // taken as a list of path keys with their quotes stripped, for
                                // example ["a","b"].
                                if (jpath.Count > 0)
                                    if (jpath[0].JsonType == JsonType.Number)
                                        paths[key] = new Tuple<short, uint, uint>(
                                            short.Parse(jpath[0].ToString()),
                                            uint.Parse(jpath[1].ToString()),
                                            uint.Parse(jpath[2].ToString())
                                        );
                                    else
                                    {
                                        IList<string> path = new List<string>();
                                        foreach (JsonValue jvalue in jpath)
                                            path.Add(jvalue.ToString().Replace("\"", ""));
                                        compositePaths[key] = path.ToArray();
                                    }
                            }
                        }
                    }

                    if (json.ContainsKey("Other") && json["Other"].JsonType == JsonType.Object)
                    {
                        others = buildMapPointDictionaryFromJsonObject(json["Other"] as JsonObject);
                    }
                }
            }
            catch (FileNotFoundException) { }
        }

        /// <summary>
        /// Entries that are not arrays are skipped. Keys must parse as short, and two keys that
        /// parse to the same number, such as "1" and "01", make ToDictionary throw
        /// ArgumentException.
        /// </summary>
        static IDictionary<short, Tuple<short, uint, uint>> buildMapPointDictionaryFromJsonObject(JsonObject jobject)
        {
            return jobject.Where(x => x.Value.JsonType == JsonType.Array).Select(x => new KeyValuePair<short, Tuple<short, uint, uint>>(
                   short.Parse(x.Key),
                   new Tuple<short, uint, uint>(
                       short.Parse(x.Value[0].ToString()),
                       uint.Parse(x.Value[1].ToString()),
                       uint.Parse(x.Value[2].ToString())
                   )
               )).ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        void dispose()
        {
            points.Clear();
            paths.Clear();
            compositePaths.Clear();
            others.Clear();
        }

        public static void Unload()
        {
            if (instance != null)
                instance.dispose();
            instance = null;
        }

        /// <summary>
        /// The query is lazy and reads the live points table, so enumerating it after Unload yields
        /// nothing.
        /// </summary>
        public static IEnumerable<KeyValuePair<short, Tuple<short, uint, uint>>> GetAllPOIFor(short id)
        {
            if (instance == null)
                instance = new MapData();

            return instance.points.Where(point => point.Value.Item1 == id);
        }

        public static Tuple<short, uint, uint> Get(short id)
        {
            if (instance == null)
                instance = new MapData();

            // Ids of zero or below select "other" points by negation: -3 reads others[3] and 0
            // reads others[0]. A missing id throws KeyNotFoundException.
            if (id <= 0)
                return instance.others[(short) -id];

            return instance.points[id];
        }

        public static IDictionary<string, Tuple<short, uint, uint>> Get(string key)
        {
            if (instance == null)
                instance = new MapData();

            // A direct path gives a one-entry dictionary. A composite path merges its subpaths in
            // list order, keeping the first entry for any repeated key. An unknown key gives null,
            // so every subkey must resolve, and subkeys must not refer back to a key being
            // resolved.
            IDictionary<string, Tuple<short, uint, uint>> path = new Dictionary<string, Tuple<short, uint, uint>>();

            if (instance.paths.ContainsKey(key))
                path[key] = instance.paths[key];
            else if (instance.compositePaths.ContainsKey(key))
            {
                foreach (string subkey in instance.compositePaths[key])
                    Get(subkey).ToList().ForEach(x => { if (!path.ContainsKey(x.Key)) path.Add(x.Key, x.Value); });
            }
            else return null;

            return path;
        }
    }
}
