// Replacement for the ink runtime (Ink.Runtime): everything that changes while a story plays
// (position, global variables, visit counts, current choices, evaluation stack and the output of
// the last Continue), saved to and restored from JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ink.Runtime
{
    public class StoryState
    {
        private readonly Story story;

        // Position: the next content to run is Container.Content[Index]; a null Container means
        // the flow has stopped (at choices or at the end).
        internal Container Container;
        internal int Index;
        internal readonly VariablesState VariablesState = new VariablesState();
        internal readonly Dictionary<string, int> Visits = new Dictionary<string, int>();
        internal readonly List<Choice> CurrentChoices = new List<Choice>();
        internal readonly List<object> EvalStack = new List<object>();
        internal readonly StringBuilder Output = new StringBuilder();

        // Only ever set inside a Continue step, never between two public calls, so not saved.
        internal bool InExpression;
        internal readonly Stack<StringBuilder> Strings = new Stack<StringBuilder>();

        internal StoryState(Story story)
        {
            this.story = story;
        }

        // Visits of the container at that exact path ("knot", "knot.stitch", "knot.0.c-1"); 0 if never.
        public int VisitCountAtPathString(string pathString)
        {
            if (pathString == null)
            {
                throw new ArgumentNullException(nameof(pathString));
            }
            int count;
            return Visits.TryGetValue(pathString, out count) ? count : 0;
        }

        public string ToJson()
        {
            JObject json = new JObject
            {
                ["pointer"] = Container == null ? JValue.CreateNull() : new JObject { ["container"] = Container.Path, ["index"] = Index },
                ["variables"] = new JObject(VariablesState.Globals.Select(x => new JProperty(x.Key, x.Value))),
                ["visits"] = new JObject(Visits.Select(x => new JProperty(x.Key, x.Value))),
                ["choices"] = new JArray(CurrentChoices.Select(x => new JObject
                {
                    ["text"] = x.text,
                    ["source"] = x.sourcePath,
                    ["target"] = x.targetPath
                })),
                ["evalStack"] = new JArray(EvalStack.ToArray()),
                ["output"] = Output.ToString()
            };
            return json.ToString(Formatting.None);
        }

        public void LoadJson(string json)
        {
            if (json == null)
            {
                throw new ArgumentNullException(nameof(json));
            }
            JObject saved;
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                saved = JObject.Load(reader);
            }

            // Everything is read before anything is changed, so a bad save leaves the state as it was.
            JToken pointer = saved["pointer"];
            Container container = pointer.Type == JTokenType.Null ? null : story.ContainerAt((string)pointer["container"]);
            int index = pointer.Type == JTokenType.Null ? 0 : (int)pointer["index"];
            List<KeyValuePair<string, object>> globals = ((JObject)saved["variables"]).Properties().Select(x => new KeyValuePair<string, object>(x.Name, valueOf(x.Value))).ToList();
            List<KeyValuePair<string, int>> visits = ((JObject)saved["visits"]).Properties().Select(x => new KeyValuePair<string, int>(x.Name, (int)x.Value)).ToList();
            List<Choice> choices = saved["choices"].Select(x => new Choice
            {
                text = (string)x["text"],
                sourcePath = (string)x["source"],
                targetPath = (string)x["target"]
            }).ToList();
            List<object> evalStack = saved["evalStack"].Select(valueOf).ToList();
            string output = (string)saved["output"];

            Container = container;
            Index = index;
            replace(VariablesState.Globals, globals);
            replace(Visits, visits);
            CurrentChoices.Clear();
            CurrentChoices.AddRange(choices);
            EvalStack.Clear();
            EvalStack.AddRange(evalStack);
            Output.Clear().Append(output);
            InExpression = false;
            Strings.Clear();
        }

        private static void replace<T>(Dictionary<string, T> target, IEnumerable<KeyValuePair<string, T>> entries)
        {
            target.Clear();
            foreach (KeyValuePair<string, T> entry in entries)
            {
                target[entry.Key] = entry.Value;
            }
        }

        private static object valueOf(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Integer:
                    return (int)token;
                case JTokenType.String:
                    return (string)token;
                default:
                    throw new FormatException("Unexpected value in saved ink state: " + token.ToString(Formatting.None));
            }
        }
    }
}
