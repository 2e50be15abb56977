// Replacement for the ink runtime (Ink.Runtime): one container of compiled ink JSON (an array
// whose last element is null or a dict of named sub-containers, "#f" count flags and "#n" name),
// and the dict instructions ({"->"}, {"*"}, {"VAR="}) inside it.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ink.Runtime
{
    internal class Container
    {
        public readonly List<object> Content = new List<object>();
        public readonly Dictionary<string, Container> Named = new Dictionary<string, Container>();
        public Container Parent;
        public string Name;
        public int IndexInParent = -1;
        public int Flags;
        public string Path = "";

        // Knots, stitches and other named containers are always counted, so visit counts work
        // whether or not the story was compiled with "count all visits".
        public bool CountsVisits
        {
            get { return (Flags & 1) != 0 || Name != null; }
        }

        public bool CountsAtStartOnly
        {
            get { return (Flags & 4) != 0; }
        }

        public static Container Load(JArray array, Container parent, string name, int indexInParent)
        {
            Container container = new Container { Parent = parent, Name = name, IndexInParent = indexInParent };
            JObject terminator = array.Count > 0 ? array[array.Count - 1] as JObject : null;
            if (terminator != null && terminator["#n"] != null)
            {
                container.Name = (string)terminator["#n"];
            }
            if (parent != null)
            {
                string component = container.Name ?? indexInParent.ToString();
                container.Path = parent.Path.Length == 0 ? component : parent.Path + "." + component;
                if (container.Name != null)
                {
                    parent.Named[container.Name] = container;
                }
            }
            for (int i = 0; i < array.Count - 1; i++)
            {
                container.Content.Add(loadContent(array[i], container, i));
            }
            if (terminator != null)
            {
                foreach (JProperty property in terminator.Properties())
                {
                    if (property.Name == "#f")
                    {
                        container.Flags = (int)property.Value;
                    }
                    else if (property.Name != "#n")
                    {
                        Load((JArray)property.Value, container, property.Name, -1);
                    }
                }
            }
            return container;
        }

        private static object loadContent(JToken token, Container container, int index)
        {
            switch (token.Type)
            {
                case JTokenType.Array:
                    return Load((JArray)token, container, null, index);
                case JTokenType.Object:
                    return new Instruction((JObject)token);
                case JTokenType.Integer:
                    // Integers and strings stay plain int and string here, where the ink runtime
                    // turns them into value and control objects.
                    return (int)token;
                case JTokenType.String:
                    return (string)token;
                default:
                    // Every other token type throws here, including a float number, which the ink
                    // runtime reads as a float value.
                    throw new JsonException("Unexpected ink content: " + token.ToString(Formatting.None));
            }
        }
    }

    internal class Instruction
    {
        public readonly string Kind;
        public readonly string Target;
        public readonly int Flags;
        public readonly bool Reassign;
        public readonly string Source;

        public Instruction(JObject json)
        {
            Source = json.ToString(Formatting.None);
            foreach (string kind in new[] { "->", "*", "VAR=" })
            {
                if (json[kind] != null && json[kind].Type == JTokenType.String)
                {
                    Kind = kind;
                    Target = (string)json[kind];
                }
            }
            Flags = json["flg"] != null ? (int)json["flg"] : 0;
            Reassign = json["re"] != null && (bool)json["re"];
            foreach (JProperty property in json.Properties())
            {
                if (property.Name != Kind && !(property.Name == "flg" && Kind == "*") && !(property.Name == "re" && Kind == "VAR="))
                {
                    // Variable diverts, conditional diverts, function calls and so on are not supported.
                    Kind = null;
                    break;
                }
            }
        }
    }
}
