// Replacement for System.Json over Newtonsoft.Json: JsonValue.Load parses with Newtonsoft and builds
// JsonObject / JsonArray / JsonPrimitive trees whose ToString() gives compact JSON text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.Json
{
    public enum JsonType
    {
        String,
        Number,
        Object,
        Array,
        Boolean
    }

    public abstract class JsonValue
    {
        public abstract JsonType JsonType { get; }

        public virtual JsonValue this[string key]
        {
            get { throw new InvalidOperationException("This JSON value has no keys."); }
            set { throw new InvalidOperationException("This JSON value has no keys."); }
        }

        public virtual JsonValue this[int index]
        {
            get { throw new InvalidOperationException("This JSON value has no indexes."); }
        }

        public virtual bool ContainsKey(string key)
        {
            throw new InvalidOperationException("This JSON value has no keys.");
        }

        public static JsonValue Load(TextReader textReader)
        {
            if (textReader == null)
            {
                throw new ArgumentNullException(nameof(textReader));
            }
            using (JsonTextReader reader = new JsonTextReader(textReader) { DateParseHandling = DateParseHandling.None })
            {
                return fromToken(JToken.ReadFrom(reader));
            }
        }

        private static JsonValue fromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    JsonObject jobject = new JsonObject();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        jobject[property.Name] = fromToken(property.Value);
                    }
                    return jobject;
                case JTokenType.Array:
                    return new JsonArray(token.Select(fromToken));
                case JTokenType.Integer:
                case JTokenType.Float:
                    return new JsonPrimitive(((JValue)token).Value, JsonType.Number);
                case JTokenType.Boolean:
                    return new JsonPrimitive((bool)token, JsonType.Boolean);
                // A JSON null becomes a string-typed primitive holding null, which prints as null;
                // System.Json gives a null JsonValue instead, so here ContainsKey is true and the
                // member read back is not null.
                case JTokenType.Null:
                    return new JsonPrimitive(null, JsonType.String);
                default:
                    return new JsonPrimitive((string)token, JsonType.String);
            }
        }
    }

    public class JsonPrimitive : JsonValue
    {
        private readonly object value;
        private readonly JsonType type;

        internal JsonPrimitive(object value, JsonType type)
        {
            this.value = value;
            this.type = type;
        }

        public override JsonType JsonType
        {
            get { return type; }
        }

        public override string ToString()
        {
            if (value == null)
            {
                return "null";
            }
            switch (type)
            {
                case JsonType.String:
                    return JsonConvert.ToString((string)value);
                case JsonType.Boolean:
                    return (bool)value ? "true" : "false";
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }

    public class JsonObject : JsonValue, IEnumerable<KeyValuePair<string, JsonValue>>
    {
        private readonly OrderedDictionary<string, JsonValue> members = new OrderedDictionary<string, JsonValue>();

        /// <summary>
        /// Internal, unlike System.Json's public constructor, so objects come only from Load; the
        /// same holds for JsonArray and JsonPrimitive.
        /// </summary>
        internal JsonObject()
        {
        }

        public override JsonType JsonType
        {
            get { return JsonType.Object; }
        }

        public ICollection<string> Keys
        {
            get { return members.Keys; }
        }

        public override JsonValue this[string key]
        {
            get { return members[key]; }
            set { members[key] = value; }
        }

        public override bool ContainsKey(string key)
        {
            return members.ContainsKey(key);
        }

        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator()
        {
            return members.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return "{" + string.Join(",", members.Select(x => JsonConvert.ToString(x.Key) + ":" + (x.Value?.ToString() ?? "null"))) + "}";
        }
    }

    public class JsonArray : JsonValue, IEnumerable<JsonValue>
    {
        private readonly List<JsonValue> items;

        internal JsonArray(IEnumerable<JsonValue> items)
        {
            this.items = new List<JsonValue>(items);
        }

        public override JsonType JsonType
        {
            get { return JsonType.Array; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Read-only, and the class has no Add or Remove, unlike System.Json's JsonArray, which can
        /// be changed.
        /// </summary>
        public override JsonValue this[int index]
        {
            get { return items[index]; }
        }

        public IEnumerator<JsonValue> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return "[" + string.Join(",", items.Select(x => x?.ToString() ?? "null")) + "]";
        }
    }
}
