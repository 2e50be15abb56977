// Replacement for the ink runtime (Ink.Runtime): plays compiled ink JSON (inkVersion 21, as written
// by inklecate or inkjs) for the subset the game's stories use: text lines, knots and stitches,
// diverts, DONE/END, choices with choice-only labels, gathers, VAR globals with assignments, and
// visit counts. Tags, glue, lists, threads, tunnels, functions and operators are not supported.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ink.Runtime
{
    public class Story
    {
        private readonly Container root;

        public Story(string jsonString)
        {
            if (jsonString == null)
            {
                throw new ArgumentNullException(nameof(jsonString));
            }
            JObject json;
            using (JsonTextReader reader = new JsonTextReader(new StringReader(jsonString.TrimStart('\uFEFF'))) { DateParseHandling = DateParseHandling.None })
            {
                json = JObject.Load(reader);
            }
            if (json["inkVersion"] == null || (int)json["inkVersion"] > 21)
            {
                throw new FormatException("Unsupported ink JSON: expected inkVersion 21 or older.");
            }
            JArray rootArray = json["root"] as JArray;
            if (rootArray == null)
            {
                throw new FormatException("ink JSON has no root container.");
            }
            root = Container.Load(rootArray, null, null, -1);
            state = new StoryState(this);

            // Declares the VAR globals, then starts at the top of the story.
            Container globalDecl;
            if (root.Named.TryGetValue("global decl", out globalDecl))
            {
                state.Container = globalDecl;
                while (state.Container != null)
                {
                    step();
                }
            }
            state.Visits.Clear();
            state.Output.Clear();
            state.Container = root;
            state.Index = 0;
            normalize();
        }

        public StoryState state { get; }

        public VariablesState variablesState
        {
            get { return state.VariablesState; }
        }

        public List<Choice> currentChoices
        {
            get { return state.CurrentChoices; }
        }

        public bool canContinue
        {
            get { return state.Container != null; }
        }

        // Runs until one line of output is complete and returns it, cleaned of extra spaces and
        // ending in "\n" (no "\n" when the flow stops mid-line; "" when it produced no text).
        // Content after the newline that makes no text (diverts, assignments, choice points) runs
        // too; if more text follows, the state is rewound to just after the newline.
        public string Continue()
        {
            if (!canContinue)
            {
                throw new InvalidOperationException("Can't continue: the story is at a choice or has ended (check canContinue).");
            }
            state.Output.Clear();
            string snapshot = null;
            while (state.Container != null)
            {
                step();
                string output = state.Output.ToString();
                int newline = output.IndexOf('\n');
                if (newline < 0)
                {
                    continue;
                }
                if (snapshot == null)
                {
                    snapshot = state.ToJson();
                }
                else if (!string.IsNullOrWhiteSpace(output.Substring(newline + 1)))
                {
                    state.LoadJson(snapshot);
                    break;
                }
            }
            return clean(state.Output.ToString());
        }

        public void ChooseChoiceIndex(int choiceIdx)
        {
            if (choiceIdx < 0 || choiceIdx >= state.CurrentChoices.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(choiceIdx), "No such choice.");
            }
            Choice choice = state.CurrentChoices[choiceIdx];
            state.CurrentChoices.Clear();
            state.Container = ContainerAt(choice.sourcePath);
            enter(ContainerAt(choice.targetPath), 0);
        }

        internal Container ContainerAt(string path)
        {
            Container container;
            int index;
            resolve(root, path, out container, out index);
            if (index != 0)
            {
                throw new FormatException("ink path '" + path + "' is not a container.");
            }
            return container;
        }

        private void step()
        {
            object content = state.Container.Content[state.Index];
            Container child = content as Container;
            if (child != null)
            {
                enter(child, 0);
            }
            else if (!execute(content))
            {
                state.Index++;
                normalize();
            }
        }

        // Runs one piece of content; true when it moved the position itself.
        private bool execute(object content)
        {
            string text = content as string;
            Instruction instruction = content as Instruction;
            if (text != null && text.StartsWith("^"))
            {
                if (state.InExpression)
                {
                    state.EvalStack.Add(text.Substring(1));
                }
                else
                {
                    emit(text.Substring(1));
                }
                return false;
            }
            if (text != null)
            {
                switch (text)
                {
                    case "\n":
                        emit(text);
                        return false;
                    case "ev":
                        state.InExpression = true;
                        return false;
                    case "/ev":
                        state.InExpression = false;
                        return false;
                    case "str":
                        state.Strings.Push(new StringBuilder());
                        state.InExpression = false;
                        return false;
                    case "/str":
                        state.EvalStack.Add(state.Strings.Pop().ToString());
                        state.InExpression = true;
                        return false;
                    case "done":
                    case "end":
                        state.Container = null;
                        state.Index = 0;
                        return true;
                    default:
                        throw new NotSupportedException("ink command '" + text + "' is not supported by this runtime.");
                }
            }
            if (instruction == null)
            {
                // An int literal.
                if (state.InExpression)
                {
                    state.EvalStack.Add(content);
                }
                else
                {
                    emit(Convert.ToString(content, CultureInfo.InvariantCulture));
                }
                return false;
            }
            Container target;
            int index;
            switch (instruction.Kind)
            {
                case "->":
                    resolve(state.Container, instruction.Target, out target, out index);
                    enter(target, index);
                    return true;
                case "*":
                    addChoice(instruction);
                    return false;
                case "VAR=":
                    if (instruction.Reassign && !state.VariablesState.Globals.ContainsKey(instruction.Target))
                    {
                        throw new InvalidOperationException("ink variable '" + instruction.Target + "' is not declared.");
                    }
                    state.VariablesState.Globals[instruction.Target] = pop();
                    return false;
                default:
                    throw new NotSupportedException("ink instruction " + instruction.Source + " is not supported by this runtime.");
            }
        }

        // Flags: 1 has a condition, 2 start content, 4 choice-only content, 8 invisible default,
        // 16 once only. The choice-only text is on top of the stack.
        private void addChoice(Instruction choicePoint)
        {
            if ((choicePoint.Flags & (1 | 2 | 8)) != 0)
            {
                throw new NotSupportedException("ink choice " + choicePoint.Source + " is not supported by this runtime (use '* [label]').");
            }
            string text = (choicePoint.Flags & 4) != 0 ? Convert.ToString(pop(), CultureInfo.InvariantCulture) : "";
            Container target;
            int index;
            resolve(state.Container, choicePoint.Target, out target, out index);
            if ((choicePoint.Flags & 16) == 0 || state.VisitCountAtPathString(target.Path) == 0)
            {
                state.CurrentChoices.Add(new Choice
                {
                    text = text.Trim(),
                    sourcePath = state.Container.Path,
                    targetPath = target.Path
                });
            }
        }

        // Moves to target.Content[index], counting a visit to each container newly entered (a
        // "count at start only" container only when entered at its start, and then even if the
        // position was already inside it).
        private void enter(Container target, int index)
        {
            HashSet<Container> previous = new HashSet<Container>();
            for (Container c = state.Container; c != null; c = c.Parent)
            {
                previous.Add(c);
            }
            bool atStart = index == 0;
            for (Container c = target; c != null; c = c.Parent)
            {
                bool inside = previous.Contains(c);
                if (c.CountsVisits && (atStart || !c.CountsAtStartOnly) && (!inside || (c.CountsAtStartOnly && atStart)))
                {
                    state.Visits[c.Path] = state.VisitCountAtPathString(c.Path) + 1;
                }
                atStart = atStart && c.IndexInParent == 0;
            }
            state.Container = target;
            state.Index = index;
            normalize();
        }

        // Past the end of a container, carries on after it in its parent; the end of a container
        // that is only named (a knot, a choice body) ends the flow.
        private void normalize()
        {
            while (state.Container != null && state.Index >= state.Container.Content.Count)
            {
                Container finished = state.Container;
                state.Container = finished.IndexInParent < 0 ? null : finished.Parent;
                state.Index = finished.IndexInParent + 1;
            }
            if (state.Container == null)
            {
                state.Index = 0;
            }
        }

        // Absolute paths start at the root; relative ones (".^.c-0") start at the content's own
        // position, so their first "^" is the container holding it.
        private void resolve(Container from, string path, out Container container, out int index)
        {
            bool relative = path.StartsWith(".");
            string[] parts = path.Length == 0 ? new string[0] : path.Substring(relative ? 1 : 0).Split('.');
            if (relative && parts[0] != "^")
            {
                throw new FormatException("Unexpected relative ink path '" + path + "'.");
            }
            container = relative ? from : root;
            index = 0;
            for (int i = relative ? 1 : 0; i < parts.Length && container != null; i++)
            {
                int n;
                if (parts[i] == "^")
                {
                    container = container.Parent;
                }
                else if (int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out n))
                {
                    if (n >= container.Content.Count)
                    {
                        container = null;
                    }
                    else if (container.Content[n] is Container)
                    {
                        container = (Container)container.Content[n];
                    }
                    else if (i == parts.Length - 1)
                    {
                        index = n;
                    }
                    else
                    {
                        container = null;
                    }
                }
                else
                {
                    Container named;
                    container = container.Named.TryGetValue(parts[i], out named) ? named : null;
                }
            }
            if (container == null)
            {
                throw new FormatException("ink path '" + path + "' was not found.");
            }
        }

        private void emit(string text)
        {
            if (state.Strings.Count > 0)
            {
                state.Strings.Peek().Append(text);
                return;
            }
            if (text == "\n")
            {
                // A newline is dropped at the start of the output, and after another newline
                // followed by nothing but spaces.
                int last = state.Output.Length - 1;
                while (last >= 0 && (state.Output[last] == ' ' || state.Output[last] == '\t'))
                {
                    last--;
                }
                if (state.Output.Length == 0 || (last >= 0 && state.Output[last] == '\n'))
                {
                    return;
                }
            }
            state.Output.Append(text);
        }

        private object pop()
        {
            if (state.EvalStack.Count == 0)
            {
                throw new InvalidOperationException("ink evaluation stack is empty.");
            }
            object value = state.EvalStack[state.EvalStack.Count - 1];
            state.EvalStack.RemoveAt(state.EvalStack.Count - 1);
            return value;
        }

        // Per line: runs of spaces and tabs become one space, and none is left at either end.
        private static string clean(string text)
        {
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                StringBuilder line = new StringBuilder();
                foreach (char c in lines[i])
                {
                    bool space = c == ' ' || c == '\t';
                    if (!space || (line.Length > 0 && line[line.Length - 1] != ' '))
                    {
                        line.Append(space ? ' ' : c);
                    }
                }
                lines[i] = line.ToString().TrimEnd(' ');
            }
            return string.Join("\n", lines);
        }
    }
}
